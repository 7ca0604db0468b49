// Stand-in for the Microsoft.AppCenter.Crashes package: each error is written as one line to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string line = "Crashes.TrackError: " + exception.GetType().FullName + ": " + exception.Message;
            if (properties != null && properties.Count > 0)
                line += " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            ErrorOutput.WriteLine(line);
        }
    }
}
