using System;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;

namespace Rabbit2.Services.StageNavigation
{
    /// <summary>
    /// What the regularity display shows. StageNavigationService fills it from the navigator, or
    /// the pilot link does when connected as pilot. The two texts follow their values, so they are
    /// right whoever sets them.
    /// </summary>
    public class RegularityData : MyNotifyPropertyChanged
    {
        private TimeSpan _Chronometer;
        /// <summary>
        /// Time since the stage start; negative before it.
        /// </summary>
        public TimeSpan Chronometer
        {
            get { return _Chronometer; }
            set
            {
                SetField(ref _Chronometer, value);
                // Whole seconds with the sign, e.g. -00:04:10.5 shows "-04:10" and 1:02:03 shows
                // "1:02:03".
                TimeSpan abs = value.Duration();
                ChronometerShortText = (value < TimeSpan.Zero ? "-" : "") + abs.ToString(abs.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
            }
        }

        private string _ChronometerShortText;
        public string ChronometerShortText
        {
            get { return _ChronometerShortText; }
            private set { SetField(ref _ChronometerShortText, value); }
        }

        private decimal _TimeToIdeal;
        /// <summary>
        /// Seconds late (positive) or early (negative) against the ideal time.
        /// </summary>
        public decimal TimeToIdeal
        {
            get { return _TimeToIdeal; }
            set
            {
                SetField(ref _TimeToIdeal, value);
                // Tenths, or hundredths when ShowCentsOfSecondsInIdealTime is on, e.g. "+1.2", "-0.4".
                TimeToIdealText = (value > 0 ? "+" : "") + value.ToString(AppSettings.ShowCentsOfSecondsInIdealTime ? "f2" : "f1");
            }
        }

        private string _TimeToIdealText;
        public string TimeToIdealText
        {
            get { return _TimeToIdealText; }
            private set { SetField(ref _TimeToIdealText, value); }
        }

        private string _TablaTime;
        public string TablaTime
        {
            get { return _TablaTime; }
            set { SetField(ref _TablaTime, value); }
        }

        private string _SubStageText;
        public string SubStageText
        {
            get { return _SubStageText; }
            set { SetField(ref _SubStageText, value); }
        }

        private Reference _ActualReference;
        public Reference ActualReference
        {
            get { return _ActualReference; }
            set { SetField(ref _ActualReference, value); }
        }

        private Reference _NextReference;
        public Reference NextReference
        {
            get { return _NextReference; }
            set { SetField(ref _NextReference, value); }
        }

        private decimal _KmRegressiveSubStage;
        public decimal KmRegressiveSubStage
        {
            get { return _KmRegressiveSubStage; }
            set { SetField(ref _KmRegressiveSubStage, value); }
        }

        private decimal _KmRegressiveReference;
        public decimal KmRegressiveReference
        {
            get { return _KmRegressiveReference; }
            set { SetField(ref _KmRegressiveReference, value); }
        }
    }
}
