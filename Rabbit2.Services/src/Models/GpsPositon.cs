/*
 * Carries one GPS fix: position, speed, accuracy, bearing and its UTC time, with no logic.
 */
using System;

namespace Rabbit2.Services.Models
{
    public class GpsPositon
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Speed { get; set; }
        public double Accuracy { get; set; }
        public double Bearing { get; set; }
        public DateTime UtcDateTime { get; set; }
    }
}
