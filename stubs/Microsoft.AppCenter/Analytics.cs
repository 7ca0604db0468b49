// Stand-in for the Microsoft.AppCenter.Analytics package: each event is written as one line to standard error.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            ErrorOutput.WriteLine("Analytics.TrackEvent: " + name);
        }
    }
}
