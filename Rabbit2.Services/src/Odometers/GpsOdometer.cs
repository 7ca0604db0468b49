using System;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;

namespace Rabbit2.Services.Odometers
{
    /// <summary>
    /// Moves the Km/h and MPH views by the distance between consecutive GPS fixes times their R
    /// (AppSettings.RGpsKm and RGpsMile, saved again whenever R changes). A fix slower than
    /// AppSettings.MinGpsSpeedToCountDistance adds no distance. PulsesTotal holds the raw metres,
    /// so a calibration turns them into a new factor. GpsPositon.Speed is taken as km/h.
    /// </summary>
    public class GpsOdometer
    {
        readonly Odometer kmh;
        readonly Odometer mph;
        GpsPositon lastPosition;

        public GpsOdometer(Odometer kmh, Odometer mph)
        {
            this.kmh = kmh;
            this.mph = mph;
            this.kmh.R = AppSettings.RGpsKm;
            this.mph.R = AppSettings.RGpsMile;
            this.kmh.OnRUpdated += (s, e) => AppSettings.RGpsKm = this.kmh.R;
            this.mph.OnRUpdated += (s, e) => AppSettings.RGpsMile = this.mph.R;

            // GpsService is started before the odometers; without it no distance is counted.
            if (GpsService.Instance != null)
                GpsService.Instance.PositonChanged += GpsService_PositonChanged;
        }

        private void GpsService_PositonChanged(object sender, GpsPositon e)
        {
            try
            {
                decimal metres = decimal.Zero;
                if (lastPosition != null && e.Speed >= AppSettings.MinGpsSpeedToCountDistance)
                {
                    metres = (decimal)Maths.CalcDistanceInMeters(lastPosition.Latitude, lastPosition.Longitude, e.Latitude, e.Longitude);
                }
                // Fixes below the minimum speed still become the last position, so drift while
                // stopped is never counted later.
                lastPosition = e;

                Update(kmh, metres, e);
                Update(mph, metres, e);
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(new ApplicationException("GpsOdometer_PositonChanged ERROR!", ex));
            }
        }

        private void Update(Odometer odometer, decimal metres, GpsPositon e)
        {
            decimal kmDiff = metres * odometer.R / 1000;
            odometer.PulsesTotal += metres;
            odometer.Km += kmDiff;
            odometer.Speed = (decimal)e.Speed * odometer.R;
            odometer.Status = $"{DateTimeService.Now.ToString("HH:mm:ss.f")} | Km[{odometer.Km:f3}] | Precision[{e.Accuracy:f1}m]";
            odometer.LastPulseUpdate = DateTime.Now;
            odometer.TriggerDataUpdated(odometer.Km, kmDiff);
        }

        public GpsPermission GetPermissionStatus()
        {
            return GpsService.Instance.GetPermissionStatus();
        }
    }
}
