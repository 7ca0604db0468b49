/*
 * Editable sub-stage row with a type, start and end km, speed and duration, where one of speed,
 * duration or end km is derived from the others. Each Calc method records in CalculatedField which
 * value it derived. TryReCalc repeats that same calculation after the inputs change. Every stored
 * property goes through SetField for change notification.
 */
using Newtonsoft.Json;
using Rabbit2.Services.Helpers;
using System;
using System.Globalization;

namespace Rabbit2.Services.Models
{
    public class SubStage : MyNotifyPropertyChanged
    {
        private SubStageType _Type;
        public SubStageType Type
        {
            get { return _Type; }
            set
            {
                if (_Type != value)
                {
                    SetField(ref _Type, value);
                    // TypeSymbol is computed from Type, so its change has to be raised by hand.
                    OnPropertyChanged(nameof(TypeSymbol));
                }
            }
        }

        public string TypeSymbol
        {
            get { return Type.GetSymbol(); }
        }

        private decimal? _KmIni;
        public decimal? KmIni
        {
            get { return _KmIni; }
            set { SetField(ref _KmIni, value); }
        }
        private decimal? _KmFin;
        public decimal? KmFin
        {
            get { return _KmFin; }
            set { SetField(ref _KmFin, value); }
        }
        private decimal? _Speed;
        public decimal? Speed
        {
            get { return _Speed; }
            set { SetField(ref _Speed, value); }
        }
        private TimeSpan _Duration;
        public TimeSpan Duration
        {
            get { return _Duration; }
            set { SetField(ref _Duration, value); }
        }
        private string _CalculatedField;
        public string CalculatedField
        {
            get { return _CalculatedField; }
            set { SetField(ref _CalculatedField, value); }
        }

        private bool _IsRefExt;
        public bool IsRefExt
        {
            get { return _IsRefExt; }
            set { SetField(ref _IsRefExt, value); }
        }

        /// <summary>
        /// KmIni 10, KmFin 40 and a 30-minute Duration give Speed 60; a null km gives a null Speed,
        /// and a zero Duration gives 0.
        /// </summary>
        public void CalcSpeed()
        {
            if (Duration.TotalHours != 0.0)
                Speed = (KmFin - KmIni) / ((decimal)Duration.TotalHours);
            else
                Speed = 0;

            CalculatedField = "Speed";
        }

        public void CalcDuration()
        {
            if (Speed != 0)
            {
                decimal? KmRes = (KmFin - KmIni);

                // Cultures whose name contains -BR divide as float, while others divide in decimal
                // and convert to double. AddHours on an empty DateTime keeps only the time of day,
                // so 25 hours becomes 01:00:00.
                if (CultureInfo.CurrentCulture.Name.ToUpper().Contains("-BR"))
                {
                    var hour = (float)KmRes / (float)Speed;
                    Duration = new DateTime().AddHours(hour).TimeOfDay;
                }
                else
                {
                    var hour = Convert.ToDouble(KmRes / Speed);
                    Duration = new DateTime().AddHours(hour).TimeOfDay;
                }

            }
            else
                Duration = TimeSpan.Zero;

            CalculatedField = "Duration";
        }

        public void CalcKmFin()
        {
            // Speed 60 for 30 minutes adds 30 to KmIni; a null Speed or KmIni leaves KmFin null.
            decimal? KmRes = (Speed * (decimal)Duration.TotalHours);
            KmFin = KmIni + KmRes;
            CalculatedField = "KmFin";
        }

        public void TryReCalc()
        {
            if (CalculatedField == "Duration")
                CalcDuration();
            else if (CalculatedField == "Speed")
                CalcSpeed();
            else if (CalculatedField == "KmFin")
                CalcKmFin();

        }

        public SubStage()
        {

        }
    }
}
