/*
 * Editor row that adds text forms of Duration and TimeFin for entry fields. Changes to Duration or
 * TimeFin refresh the matching string through the OnPropertyChanged override. TryParseDuration and
 * TryParseTimeFin carry edited text back into the TimeSpan values. TxtKmFinFocus is a UI hint kept
 * out of JSON.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Rabbit2.Services.Models
{
    public class SubStageEditorModel : SubStageExtended
    {
        private string _DurationString;
        public string DurationString
        {
            get { return _DurationString; }
            set
            {
                if (_DurationString != value)
                    SetField(ref _DurationString, value);
            }
        }

        private string _TimeFinString;
        public string TimeFinString
        {
            get { return _TimeFinString; }
            set
            {
                if (_TimeFinString != value)
                    SetField(ref _TimeFinString, value);
            }
        }

        [JsonIgnore]
        public bool TxtKmFinFocus { get; set; }

        public SubStageEditorModel()
        {

        }

        /// <summary>
        /// Copies the base values, including Number and TimeFin; TimeIni, KmPartial, KmAcumulated,
        /// ZeroOnStart and the Previous and Next links keep their defaults.
        /// </summary>
        public SubStageEditorModel(SubStageExtended sse)
        {
            Number = sse.Number;
            Type = sse.Type;
            KmIni = sse.KmIni;
            KmFin = sse.KmFin;
            Speed = sse.Speed;
            Duration = sse.Duration;
            TimeFin = sse.TimeFin;
            CalculatedField = sse.CalculatedField;
            IsRefExt = sse.IsRefExt;
        }

        public override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Duration))
                SetDurationString();
            if (propertyName == nameof(TimeFin))
                SetTimeFinString();
        }

        /// <summary>
        /// Writes the backing field directly, which skips the setter's equality check, so a
        /// notification is always raised. A zero Duration shows as empty, and 1 h 5 min 30.2 s
        /// shows as 01:05:30.2. The hh part holds only hours, so whole days are not shown.
        /// </summary>
        void SetDurationString()
        {
            if (Duration != TimeSpan.Zero)
            {
                _DurationString = Duration.ToString("hh\\:mm\\:ss\\.f");
                OnPropertyChanged(nameof(DurationString));
            }
            else
            {
                _DurationString = null;
                OnPropertyChanged(nameof(DurationString));
            }
        }

        void SetTimeFinString()
        {
            if (TimeFin != TimeSpan.Zero)
            {
                _TimeFinString = TimeFin.ToString("hh\\:mm\\:ss\\.f");
                OnPropertyChanged(nameof(TimeFinString));
            }
            else
            {
                TimeFinString = null;
                OnPropertyChanged(nameof(TimeFinString));
            }
        }

        public bool TryParseDuration()
        {
            bool ok = false;

            // Empty text counts as valid and leaves Duration unchanged.
            if (string.IsNullOrEmpty(DurationString))
            {
                DurationString = null;
                ok = true;
            }
            else
            {
                // Text with one colon is read as minutes and seconds: 05:30 becomes 00:05:30, five
                // and a half minutes, where TimeSpan.TryParse alone would read it as hours and
                // minutes.
                if (DurationString.ToCharArray().Count(f => f == ':') == 1)
                    DurationString = "00:" + DurationString;

                TimeSpan ts;
                if (TimeSpan.TryParse(DurationString, out ts))
                {
                    Duration = ts;
                    ok = true;
                }
            }

            return ok;
        }

        public bool TryParseTimeFin()
        {
            bool ok = false;

            if (string.IsNullOrEmpty(TimeFinString))
            {
                TimeFinString = null;
                ok = true;
            }
            else
            {
                TimeSpan ts;
                // No prefix is added here, so 05:30 parses as five hours thirty minutes; text that
                // fails to parse returns false and keeps TimeFin.
                if (TimeSpan.TryParse(TimeFinString, out ts))
                {
                    TimeFin = ts;
                    ok = true;
                }
            }

            return ok;
        }
    }
}
