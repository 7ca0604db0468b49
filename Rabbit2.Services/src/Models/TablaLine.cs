using Rabbit2.Services.Helpers;
using System;

namespace Rabbit2.Services.Models
{
    /// <summary>
    /// One line of the distance table: a km mark and the time it is reached.
    /// </summary>
    public class TablaLine : MyNotifyPropertyChanged
    {
        private decimal _Km;
        public decimal Km
        {
            get { return _Km; }
            set { SetField(ref _Km, value); }
        }

        private TimeSpan _Time;
        public TimeSpan Time
        {
            get { return _Time; }
            set { SetField(ref _Time, value); }
        }

        private bool _IsPassed;
        public bool IsPassed
        {
            get { return _IsPassed; }
            set { SetField(ref _IsPassed, value); }
        }

        public EventHandler OnLineDoubleTap;

        public TablaLine Previous { get; set; }
        public TablaLine Next { get; set; }
    }
}
