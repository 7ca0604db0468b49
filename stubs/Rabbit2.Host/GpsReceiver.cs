// Part of the host stand-in: the phone's GPS receiver (ICrossGps), replaying the track file named by RABBIT2_GPS_TRACK.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Models;
using Xamarin.Forms;

namespace Rabbit2.Host
{
    /// <summary>
    /// Each StartLocationUpdates replays the track from its first line: one
    /// "latitude,longitude,speed_kmh,bearing" line a second, stamped with the current time and
    /// raised on the main thread, as a phone raises its location updates. Speed stays in km/h.
    /// Lines that do not start with a number (a header) are skipped. Without a track file no
    /// position comes, as with a receiver that has no fix.
    /// </summary>
    public class GpsReceiver : ICrossGps
    {
        public event EventHandler<GpsPositon> PositionChanged;
        public event EventHandler<string> StatusChanged;

        CancellationTokenSource running;

        public GpsPermission GetPermissionStatus()
        {
            return GpsPermission.Granted;
        }

        public void StartLocationUpdates()
        {
            string file = Environment.GetEnvironmentVariable("RABBIT2_GPS_TRACK");
            if (running != null || string.IsNullOrEmpty(file)) return;
            running = new CancellationTokenSource();
            var token = running.Token;
            Task.Run(async () =>
            {
                foreach (var line in File.ReadLines(file))
                {
                    if (token.IsCancellationRequested) break;
                    var f = line.Split(',');
                    if (f.Length < 4 || !double.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)) continue;
                    var position = new GpsPositon()
                    {
                        Latitude = latitude,
                        Longitude = double.Parse(f[1], CultureInfo.InvariantCulture),
                        Speed = double.Parse(f[2], CultureInfo.InvariantCulture),
                        Bearing = double.Parse(f[3], CultureInfo.InvariantCulture),
                        Accuracy = 3,
                        UtcDateTime = DateTime.UtcNow,
                    };
                    Device.BeginInvokeOnMainThread(() => PositionChanged?.Invoke(this, position));
                    await Task.Delay(1000);
                }
            });
        }

        public void StopLocationUpdates()
        {
            running?.Cancel();
            running = null;
        }
    }
}
