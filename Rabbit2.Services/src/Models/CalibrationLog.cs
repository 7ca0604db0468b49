/*
 * Describes one saved calibration snapshot: when it was taken, under what name, whether it is kept
 * as a favorite, and six decimal correction factors.
 */
using System;

namespace Rabbit2.Services.Models
{
    public class CalibrationLog
    {
        public DateTime CreatedAt { get; set; }

        public string Name { get; set; }

        public bool IsFavorite { get; set; }

        public decimal R_GPS_KM { get; set; }

        public decimal R_GPS_MPH { get; set; }

        public decimal R_RB_S1 { get; set; }

        public decimal R_RB_S2 { get; set; }

        public decimal R_RT_S1 { get; set; }

        public decimal R_RT_S2 { get; set; }
    }
}
