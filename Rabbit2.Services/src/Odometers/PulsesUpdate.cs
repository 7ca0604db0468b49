using System;

namespace Rabbit2.Services.Odometers
{
    /// <summary>
    /// One pulse message of the box: the speed of each sensor in km/h and the metres each sensor
    /// counted in it (its pulses times its R).
    /// </summary>
    public class PulsesUpdate : EventArgs
    {
        public decimal speedS1;
        public decimal speedS2;
        public decimal metresS1;
        public decimal metresS2;
    }
}
