using System;
using System.Threading;
using Rabbit2.Services;

namespace Rabbit2.Tests.PilotE2E
{
    /// <summary>
    /// Starts the services as the app does (MainService with its timers; settings from
    /// $RABBIT2_HOME/preferences.json) and prints one line a second for 60 s. Given a km, this is
    /// the co-driver: once started it sets trip 1 to that km, as the Ckm button does.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Rabbit2.Host.HostPlatform.Init();
            var main = new MainService();
            _ = main.RunService(CancellationToken.None);
            for (int i = 0; i < 60; i++)
            {
                Thread.Sleep(1000);
                if (!main.Started) continue;
                var trip = OdoTripsServices.Instance.OdoTrip1;
                if (args.Length > 0 && trip.Km != decimal.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture))
                    trip.Ckm(decimal.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture));
                var reg = StageNavigationService.Instance.RegularityData;
                Console.WriteLine($"asPilot={AppSettings.IsConnectedAsPilot} km={trip.Km:f3} chrono={reg.Chronometer:hh\\:mm\\:ss} pilotTime={DateTimeService.PilotTime}");
            }
        }
    }
}
