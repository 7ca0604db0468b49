using System;
using System.Globalization;
using Rabbit2.Resources;
using Rabbit2.Services.Helpers;
using Xamarin.Forms;

namespace Rabbit2.Services.OdoTrips
{
    /// <summary>
    /// A trip odometer. AddKms takes what the odometer counted; adjustments (laps, Ckm, buttons,
    /// references) move Km only, so KmAbsolute keeps the distance really counted. Corrections made
    /// by hand are written as adjust logs in metres, which the undo-adjust list can reverse.
    /// </summary>
    public class OdoTrip : MyNotifyPropertyChanged
    {
        private decimal _Km;
        /// <summary>
        /// Changed only through AddKms, AddKmsPrivate, SetKm and the lap and reset methods.
        /// </summary>
        public decimal Km
        {
            get { return _Km; }
        }

        private decimal _KmAbsolute;
        /// <summary>
        /// Sum of all that AddKms took; adjustments and Reset leave it alone.
        /// </summary>
        public decimal KmAbsolute
        {
            get { return _KmAbsolute; }
        }

        private decimal _Speed;
        public decimal Speed
        {
            get { return _Speed; }
            set { SetField(ref _Speed, value); }
        }

        private decimal _Average;
        public decimal Average
        {
            get { return _Average; }
            set { SetField(ref _Average, value); }
        }

        /// <summary>
        /// DateTimeService ticks of the last odometer reading put into Km.
        /// </summary>
        public long KmSetTicks { get; private set; }

        // Km read when the lap dialog opened; LapFinish moves the trip by the difference to it.
        private decimal lapKm;

        // Distance counted since the last reset and the moment it started to move, for Average.
        private decimal averageKm;
        private long averageStartTicks;

        public OdoTrip()
        {
        }

        /// <summary>
        /// Adds a distance counted by the odometer (negative when counting down) and notifies Km.
        /// </summary>
        public void AddKms(decimal km)
        {
            lock (this)
            {
                long now = DateTimeService.Now.Ticks;
                _Km += km;
                _KmAbsolute += km;
                averageKm += Math.Abs(km);
                if (averageStartTicks == 0)
                    averageStartTicks = now;
                KmSetTicks = now;
            }
            OnPropertyChanged(nameof(Km));
            OnPropertyChanged(nameof(KmAbsolute));
        }

        /// <summary>
        /// Moves Km without raising the "Km" notification; the caller raises it when it is done.
        /// </summary>
        public void AddKmsPrivate(decimal km)
        {
            lock (this)
            {
                _Km += km;
            }
        }

        /// <summary>
        /// Sets the absolute value, as received from the pilot link.
        /// </summary>
        public void SetKm(decimal km)
        {
            lock (this)
            {
                _Km = km;
                KmSetTicks = DateTimeService.Now.Ticks;
            }
            OnPropertyChanged(nameof(Km));
        }

        /// <summary>
        /// Average is the distance counted since the reset over the time since it started to move.
        /// For example, 1 km in 1 minute gives 60.
        /// </summary>
        public void CalcAverageSpeed()
        {
            decimal average = 0;
            lock (this)
            {
                if (averageStartTicks != 0)
                {
                    decimal hours = (DateTimeService.Now.Ticks - averageStartTicks) / (decimal)TimeSpan.TicksPerHour;
                    if (hours > 0)
                        average = averageKm / hours;
                }
            }
            Average = average;
        }

        /// <summary>
        /// Sets the trip and its average to zero. KmAbsolute goes on.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                _Km = 0;
                lapKm = 0;
                averageKm = 0;
                averageStartTicks = 0;
            }
            Average = 0;
            OnPropertyChanged(nameof(Km));
        }

        /// <summary>
        /// Freezes the trip value at this moment and returns it.
        /// </summary>
        public decimal LapStart()
        {
            lapKm = _Km;
            return lapKm;
        }

        /// <summary>
        /// km is what the trip should have read at LapStart; the trip moves by the difference, so
        /// the distance covered since then is kept. For example, a lap at 5.000 corrected to 5.050
        /// adds 0.050 and logs "Lap +50".
        /// </summary>
        public void LapFinish(decimal km, string source = null)
        {
            Adjust(km - lapKm, source ?? "Lap");
        }

        /// <summary>
        /// Sets the trip to km at this moment, e.g. when passing the reference at km.
        /// </summary>
        public void Ckm(decimal km)
        {
            Adjust(km - _Km, "Ckm");
        }

        /// <summary>
        /// Asks for the value the trip should read at this moment and applies it as a lap.
        /// </summary>
        public void OpenLapDialog()
        {
            decimal km = LapStart();
            string format = AppSettings.Work10m ? "f2" : "f3";
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    string text = await Application.Current.MainPage.DisplayPromptAsync(Texts.Trip, null, "OK", Texts.Cancel, null, -1, Keyboard.Numeric, km.ToString(format, CultureInfo.InvariantCulture));
                    if (!string.IsNullOrEmpty(text))
                        LapFinish(Convert.ToDecimal(text.Replace(",", "."), CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    ErrorLogger.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Moves the trip by delta km, notifies Km and writes an adjust log in metres, e.g. a delta
        /// of -0.020 from "Ckm" logs "Ckm -20" with the value -20.
        /// </summary>
        private void Adjust(decimal delta, string source)
        {
            AddKmsPrivate(delta);
            OnPropertyChanged(nameof(Km));
            var desc = source + " " + (delta > 0 ? "+" : "") + (delta * 1000).ToString("f0");
            MainService.AddNewLog(true, desc, (int)(delta * 1000));
        }
    }
}
