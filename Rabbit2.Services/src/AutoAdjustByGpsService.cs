using System;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;

namespace Rabbit2.Services
{
    /// <summary>
    /// When a GPS fix falls inside the radius of a reference marked AutoAdjustByGpsPosition, the
    /// navigation trip is set to that reference's km. While the car stays inside the radius, only
    /// a fix closer than the one already used corrects again.
    /// </summary>
    public class AutoAdjustByGpsService
    {
        public static AutoAdjustByGpsService Instance;

        /// <summary>
        /// Raised with the correction in km, e.g. 0.012 when the trip was 12 m short.
        /// </summary>
        public event EventHandler<decimal> OdometerCorrectionHappened;

        private Reference lastReference;
        private AutoAdjustByGpsPoint lastPoint;

        public AutoAdjustByGpsService()
        {
            AutoAdjustByGpsService.Instance = this;

            if (GpsService.Instance != null)
                GpsService.Instance.PositonChanged += GpsService_PositonChanged;
        }

        private void GpsService_PositonChanged(object sender, GpsPositon e)
        {
            try
            {
                if (!AppSettings.AutoAdjustByGpsPosition)
                    return;

                var nav = StageNavigationService.Instance;
                if (nav == null || nav.StageNavigator == null || nav.StageNavigator.Stage == null || nav.OdoTrip == null)
                    return;

                foreach (var reference in nav.StageNavigator.Stage.References)
                {
                    if (!reference.AutoAdjustByGpsPosition)
                        continue;

                    double distance = Maths.CalcDistanceInMeters(e.Latitude, e.Longitude, reference.Latitude, reference.Longitude);
                    if (distance > reference.Radio)
                        continue;

                    // Inside the radius: a reference already used is corrected again only from a
                    // closer fix.
                    if (reference == lastReference && distance >= lastPoint.Distance)
                        return;

                    decimal delta = reference.Km - nav.OdoTrip.Km;
                    lastReference = reference;
                    lastPoint = new AutoAdjustByGpsPoint { Latitude = e.Latitude, Longitude = e.Longitude, Km = reference.Km, Distance = distance };

                    nav.OdoTrip.AddKmsPrivate(delta);
                    nav.OdoTrip.OnPropertyChanged("Km");

                    // Logged like the other corrections, in metres, e.g. "Gps +12".
                    var desc = "Gps " + (delta > 0 ? "+" : "") + (delta * 1000).ToString("f0");
                    MainService.AddNewLog(true, desc, (int)(delta * 1000));

                    OdometerCorrectionHappened?.Invoke(this, delta);
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }
        }
    }
}
