using System;
using Rabbit2.Services.Helpers;

namespace Rabbit2.Services.Odometers
{
    /// <summary>
    /// The reading of one distance source. R is metres per pulse for the box sensors and the
    /// km factor for the GPS views; PulsesTotal counts pulses (raw GPS metres for the GPS views),
    /// so a calibration can derive a new R from it. LastPulseUpdate is on the local clock.
    /// </summary>
    public class Odometer : MyNotifyPropertyChanged
    {
        public string Id { get; set; }
        public OdometerTypes Type { get; set; }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { SetField(ref _Name, value); }
        }

        private string _Status;
        public string Status
        {
            get { return _Status; }
            set { SetField(ref _Status, value); }
        }

        private decimal _Km;
        public decimal Km
        {
            get { return _Km; }
            set { SetField(ref _Km, value); }
        }

        private decimal _Speed;
        public decimal Speed
        {
            get { return _Speed; }
            set { SetField(ref _Speed, value); }
        }

        private decimal _R;
        public decimal R
        {
            get { return _R; }
            set
            {
                // Only a real change is reported, so listeners save the factor once per change.
                if (SetField(ref _R, value))
                    OnRUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public decimal PulsesTotal { get; set; }
        public DateTime LastPulseUpdate { get; set; }
        public bool IsCalibrating { get; set; }

        public event EventHandler<OdoDataUpdatedEventArgs> OnDataUpdated;
        public event EventHandler OnRUpdated;

        /// <summary>
        /// Raised after Km and Speed are set; kmDiff is the distance added by this update.
        /// </summary>
        public void TriggerDataUpdated(decimal newKmValue, decimal kmDiff)
        {
            OnDataUpdated?.Invoke(this, new OdoDataUpdatedEventArgs(newKmValue, kmDiff));
        }
    }
}
