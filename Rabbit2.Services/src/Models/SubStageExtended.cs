/*
 * Sub-stage row extended with values used during the run: number, partial and accumulated km,
 * start and end times, and links to the neighbouring rows. All of these are JsonIgnore, so they
 * are not saved and must be filled again after loading or cloning. CalcIdealKm gives the ideal
 * distance at a given race time, and CalcIdealTime gives the ideal time for a given distance.
 */
using Newtonsoft.Json;
using Rabbit2.Services.Helpers;
using System;

namespace Rabbit2.Services.Models
{
    public class SubStageExtended : SubStage
    {
        public SubStageExtended()
        {

        }

        public SubStageExtended(SubStage subStage)
        {
            Type = subStage.Type;
            KmIni = subStage.KmIni;
            KmFin = subStage.KmFin;
            Speed = subStage.Speed;
            Duration = subStage.Duration;
            CalculatedField = subStage.CalculatedField;
            IsRefExt = subStage.IsRefExt;
        }

        private int _Number;
        [JsonIgnore]
        public int Number
        {
            get { return _Number; }
            set { SetField(ref _Number, value); }
        }

        private decimal _KmPartial;
        [JsonIgnore]
        public decimal KmPartial
        {
            get { return _KmPartial; }
            set { SetField(ref _KmPartial, value); }
        }

        private decimal _KmAcumulated;
        [JsonIgnore]
        public decimal KmAcumulated
        {
            get { return _KmAcumulated; }
            set { SetField(ref _KmAcumulated, value); }
        }

        private TimeSpan _TimeIni;
        [JsonIgnore]
        public TimeSpan TimeIni
        {
            get { return _TimeIni; }
            set { SetField(ref _TimeIni, value); }
        }

        private TimeSpan _TimeFin;
        [JsonIgnore]
        public TimeSpan TimeFin
        {
            get { return _TimeFin; }
            set { SetField(ref _TimeFin, value); }
        }

        [JsonIgnore]
        public bool ZeroOnStart { get; set; }
        [JsonIgnore]
        public SubStageExtended Previous { get; set; }
        [JsonIgnore]
        public SubStageExtended Next { get; set; }


        /// <summary>
        /// Returns 0 for a negative time or a time outside TimeIni to TimeFin. Speed, table and
        /// link rows that have a Speed return the speed-based distance, and a neutral row returns
        /// its next row's KmIni. Anything else, such as a null Speed, returns -1.
        /// </summary>
        public decimal CalcIdealKm(TimeSpan tempoAtual)
        {
            decimal KmIdeal = -1;

            if (tempoAtual.TotalSeconds < 0)
            {
                KmIdeal = 0;
            }
            else if (TimeIni > tempoAtual || TimeFin < tempoAtual)
            {
                KmIdeal = 0;
            }
            else
            {
                if ((Type == SubStageType.Speed || Type == SubStageType.TablaKm || Type == SubStageType.TableTime) && Speed != null)
                {
                    KmIdeal = KmIdealAux(tempoAtual, Speed.Value);
                }
                else if (Type == SubStageType.Link && Speed != null)
                {
                    KmIdeal = KmIdealAux(tempoAtual, Speed.Value);
                }
                else if (Type == SubStageType.Neutral && Next != null)
                {
                    if (Next.KmIni != null)
                        KmIdeal = Next.KmIni.Value;
                }
            }

            return KmIdeal;
        }

        private decimal KmIdealAux(TimeSpan tempoAtual, decimal velMed)
        {
            // Speed 60 from TimeIni 00:10 to 00:40 gives 30 km; unless ZeroOnStart is set, the
            // previous row's KmFin, say 12, is added, giving 42.
            var rawKmIdeal = velMed * (decimal)(tempoAtual - TimeIni).TotalHours;

            if (ZeroOnStart == false && Previous != null)
            {
                if (Previous.KmFin != null)
                    rawKmIdeal = rawKmIdeal + (Previous.KmFin.Value);
            }

            return rawKmIdeal;
        }

        /// <summary>
        /// Works the distance calculation backwards: KmIni 12, km 42 and Speed 60 give 0.5 h,
        /// returned as TimeIni plus 00:30. A zero Speed returns TimeSpan.Zero, and a span over 24
        /// hours keeps only its time of day.
        /// </summary>
        public TimeSpan CalcIdealTime(decimal km)
        {
            var subKm = km - KmIni;
            if (Speed == 0)
                return TimeSpan.Zero;

            var hours = subKm / Speed;
            var date = new DateTime(1900, 1, 1).AddHours(Convert.ToDouble(hours));
            return TimeIni + date.TimeOfDay;
        }
    }
}
