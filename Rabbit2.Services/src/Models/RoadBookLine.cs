/*
 * Bindable row for one roadbook line, with distances, GPS position and tulip data. Only IsPassed
 * and NotesChanged raise change notifications; the other members are plain auto-properties.
 */
using Rabbit2.Services.Helpers;
using System;

namespace Rabbit2.Services.Models
{
    public class RoadBookLine : MyNotifyPropertyChanged
    {
        public RoadBookLine()
        {

        }

        private bool _IsPassed;
        public int RefNumber { get; set; }
        public decimal KmPartial { get; set; }
        public decimal Km { get; set; }
        public int Decimals { get; set; }
        public bool ZeroOnStart { get; set; }
        public bool RefXXX { get; set; }
        public bool Exac { get; set; }
        public bool CreatedInsideApp { get; set; }
        public string TulipImages { get; set; }
        public string TulipInfo { get; set; }
        public string SubStageType { get; set; }
        public int SubStageNumber { get; set; }
        /// <summary>
        /// Previous and Next let code walk the lines in order without an index.
        /// </summary>
        public RoadBookLine Previous { get; set; }
        public RoadBookLine Next { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public bool AutoAdjustByGpsPosition { get; set; }
        public bool IsPassed
        {
            get { return _IsPassed; }
            set { SetField(ref _IsPassed, value); }
        }

        /// <summary>
        /// These are public delegate fields rather than events, so any holder of the line can
        /// assign or invoke them; both stay null until assigned.
        /// </summary>
        public EventHandler OnSetStartTimeClick;
        public EventHandler OnLineDoubleTap;

        private bool _NotesChanged;
        public bool NotesChanged
        {
            get { return _NotesChanged; }
            set { SetField(ref _NotesChanged, value); }
        }
    }
}
