/*
 * Acts as the two-sensor box odometer, but when either sensor's R changes it saves the new value
 * to the RabbitTest settings for S1 or S2. CalibrationHistory snapshots these values as R_RT_S1
 * and R_RT_S2.
 */
using System;
using Rabbit2.Services.Odometers;

namespace Rabbit2.Services.Odometers
{
    public class RabbitTestOdometer : RabbitBoxOdometer
    {
        public RabbitTestOdometer(Odometer s1Odometer,
            Odometer s2Odometer,
            decimal RS1,
            decimal RS2) : base(s1Odometer, s2Odometer, RS1, RS2)
        {
        }

        protected override void S1Odometer_OnRUpdated(object sender, EventArgs e)
        {
            AppSettings.RRabbitTestS1 = S1Odometer.R;
        }

        protected override void S2Odometer_OnRUpdated(object sender, EventArgs e)
        {
            AppSettings.RRabbitTestS2 = S2Odometer.R;
        }
    }
}
