/*
 * Feeds two trip counters from whichever odometer is selected. The constructor publishes itself as
 * Instance, creates both trips, hooks the selected odometer's data event, follows selection
 * changes by moving that hook, and starts a one-second timer for average speeds. Outside pilot
 * mode each update adds the km difference to both trips; as pilot, trip 1 copies the absolute km
 * and speed. Dispose clears Instance and unhooks both events.
 */
using System;
using Rabbit2.Services.Odometers;
using Rabbit2.Services.OdoTrips;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
namespace Rabbit2.Services
{
    public class OdoTripsServices : IDisposable
    {
        public static OdoTripsServices Instance;
        private Odometer Odometer;

        public OdoTrip OdoTrip1;
        public OdoTrip OdoTrip2;

        public OdoTripsServices()
        {
            OdoTripsServices.Instance = this;

            this.OdoTrip1 = new OdoTrip();
            this.OdoTrip2 = new OdoTrip();

            this.UpdateSelectedOdometer();
            OdometersService.Instance.SelectedOdometerChanged += OdometersService_SelectedOdometerChanged;

            Timer.StartTimer(TimeSpan.FromMilliseconds(1000),CalcAverageSpeeds);
        }

        private bool CalcAverageSpeeds()
        {
            if (!AppSettings.IsConnectedAsPilot)
            {
                this.OdoTrip1.CalcAverageSpeed();
                this.OdoTrip2.CalcAverageSpeed();
            }
            // The result tells the timer whether to keep running, and it turns false once Dispose
            // has cleared Instance.
            return (OdoTripsServices.Instance != null);
        }

        private void OdometersService_SelectedOdometerChanged(
            object sender,
            Odometer e)
        {
            this.UpdateSelectedOdometer();
        }

        private void UpdateSelectedOdometer()
        {
            if (this.Odometer != null)
            {
                // Unhooking first keeps the previous odometer from also feeding the trips, which
                // would count the same distance twice.
                this.Odometer.OnDataUpdated -= Odometer_OnDataUpdated;
            }
            this.Odometer = OdometersService.Instance.SelectedOdometer;
            this.Odometer.OnDataUpdated += Odometer_OnDataUpdated;
        }

        private void Odometer_OnDataUpdated(object sender, OdoDataUpdatedEventArgs e)
        {
            OdoTrips_KmUpdated(sender,e);

            _ = System.Threading.Tasks.Task.Run(()=>{
                if (!AppSettings.IsConnectedAsPilot)
                {
                    this.OdoTrip1.Speed = this.Odometer.Speed;
                    this.OdoTrip2.Speed = this.Odometer.Speed;
                }
            });
        }

        private void OdoTrips_KmUpdated(object sender, OdoDataUpdatedEventArgs e)
        {
            if (!AppSettings.IsConnectedAsPilot)
            {
                decimal kmDiff = e.KmDiff;
                // Only forward movement counts, except during calibration: CalibartionEnd raises a
                // negative difference such as 1.950 - 2.000 = -0.050 with IsCalibrating set, so
                // the trips are corrected down.
                if (kmDiff > Decimal.Zero || Odometer.IsCalibrating)
                {
                    if (AppSettings.ReversedKm)
                    {
                        // With ReversedKm a forward 0.010 becomes -0.010, so the trips count down.
                        kmDiff *= Decimal.MinusOne;
                    }
                    this.OdoTrip1.AddKms(kmDiff);
                    this.OdoTrip2.AddKms(kmDiff);
                }
            }
            else
            {
                this.OdoTrip1.SetKm(e.NewKmValue);
                // The speed too: the local speed update skips the trips as a pilot.
                this.OdoTrip1.Speed = this.Odometer.Speed;
            }
        }

        public void Dispose()
        {
            OdoTripsServices.Instance = null;
            OdometersService.Instance.SelectedOdometerChanged -= OdometersService_SelectedOdometerChanged;
            this.Odometer.OnDataUpdated -= Odometer_OnDataUpdated;
        }
    }
}
