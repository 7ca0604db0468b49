/*
 * Wraps a platform GPS locator obtained through Xamarin.Forms DependencyService, relaying its
 * position and status events and keeping the last fix and a bearing text for binding. The first
 * constructed instance becomes the shared Instance, and on the main thread it wires the locator's
 * events and starts updates. Injected coordinates first stop live updates, then go through the
 * same position handler as real fixes, so subscribers see both alike.
 */
using System;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Xamarin.Forms;

namespace Rabbit2.Services
{
    public class GpsService : MyNotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only by the first constructed instance; later instances never look up or assign
        /// a locator.
        /// </summary>
        public static GpsService Instance;
        ICrossGps locator;
        public bool locator_LocationUpdates_IsStarted;


        public event EventHandler<GpsPositon> PositonChanged;
        public event EventHandler<string> StatusChanged;

        public GpsPositon lastPosition;


        string _CompassText;

        public string CompassText
        {
            get { return _CompassText; }
            private set { SetField(ref _CompassText, value); }
        }

        public GpsService()
        {
            if (Instance == null)
            {
                Instance = this;
                
                _CompassText = "???°";
                // The locator stays null until this queued action runs on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    locator = DependencyService.Get<ICrossGps>();
                    locator.PositionChanged += Locator_PositionChanged;
                    locator.StatusChanged += Locator_StatusChanged;
                    StartLocationUpdates();
                });
            }
        }



        public void StartLocationUpdates()
        {
            locator.StartLocationUpdates();
            locator_LocationUpdates_IsStarted = true;
        }

        private void Locator_PositionChanged(object sender, GpsPositon e)
        {
            PositonChanged?.Invoke(sender, e);

            // A NaN bearing keeps the previous text, "???°" until the first real bearing; a
            // bearing of 87.6 shows "88°".
            if (!double.IsNaN(e.Bearing))
            {
                CompassText = string.Format("{0:f0}°", e.Bearing);
            }

            // Stored after subscribers run, so during PositonChanged lastPosition still holds the
            // previous fix.
            lastPosition = e;
        }

        private void Locator_StatusChanged(object sender, string e)
        {
            StatusChanged?.Invoke(sender, e);

        }

        /// <summary>
        /// Gets the permission status of the GPS
        /// </summary>
        /// <returns>Returns a <see cref="GpsPermission" />.</returns>
        public GpsPermission GetPermissionStatus()
        {
            return locator.GetPermissionStatus();
        }

        /// <summary>
        /// Stops listening for GPS updates
        /// </summary>
        public void Stop()
        {
            locator.StopLocationUpdates();
            locator_LocationUpdates_IsStarted = false;

        }

        internal void InjectGpsCoords(double latitude, double longitude, double speed)
        {
            // Live updates are stopped so real fixes don't interleave with injected ones.
            if (locator_LocationUpdates_IsStarted) Stop();
            var bearing = 0f;
            // The first injection has no previous point, so the bearing stays 0; later ones use
            // the angle from the last position to the new point.
            if (lastPosition != null) bearing = (float)Maths.AngleFrom2Coords(lastPosition.Latitude, lastPosition.Longitude, latitude, longitude);
            var gpsPos = new GpsPositon()
            {
                Latitude = latitude,
                Longitude = longitude,
                Speed = speed,
                Bearing = bearing,
                Accuracy = 0.1f,
                UtcDateTime = DateTimeService.Now.ToUniversalTime(),
            };
            // Passes null as sender, so subscribers get no locator reference for injected fixes.
            Locator_PositionChanged(null, gpsPos);
        }

        internal void InjectGpsCoords(DateTime gpsDateTime, double latitude, double longitude, int gpsSpeed, int gpsHeading, double gpsAccuracy)
        {
            if (locator_LocationUpdates_IsStarted) Stop();
            var gpsPos = new GpsPositon()
            {
                Latitude = latitude,
                Longitude = longitude,
                Speed = gpsSpeed,
                Bearing = gpsHeading,  
                Accuracy = gpsAccuracy,  
                UtcDateTime = gpsDateTime,   

            };
            Locator_PositionChanged(null, gpsPos);
        }
    }
}
