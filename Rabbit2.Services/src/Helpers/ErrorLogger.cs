using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace Rabbit2.Services.Helpers
{
    /// <summary>
    /// Reports handled errors to the crash service.
    /// </summary>
    public static class ErrorLogger
    {
        private static DateTime lastErrorPerMinute = DateTime.MinValue;

        public static void TrackError(Exception ex, IDictionary<string, string> properties = null)
        {
            Crashes.TrackError(ex, properties);
        }

        /// <summary>
        /// For errors raised on every tick: at most one is reported per minute, the rest are dropped.
        /// </summary>
        public static void TrackErrorPerMinute(Exception ex)
        {
            if (DateTime.Now - lastErrorPerMinute < TimeSpan.FromMinutes(1))
                return;

            lastErrorPerMinute = DateTime.Now;
            TrackError(ex);
        }
    }
}
