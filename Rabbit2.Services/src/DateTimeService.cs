using System;

namespace Rabbit2.Services
{
    /// <summary>
    /// The app clock: the device's local time shifted by the adjustment added so far.
    /// </summary>
    public static class DateTimeService
    {
        private static TimeSpan offset = TimeSpan.Zero;

        public static DateTime Now
        {
            get { return DateTime.Now + offset; }
        }

        /// <summary>
        /// Time of day last reported by the pilot link.
        /// </summary>
        public static TimeSpan PilotTime { get; set; }

        public static void AddMilliseconds(double ms)
        {
            offset += TimeSpan.FromMilliseconds(ms);
        }
    }
}
