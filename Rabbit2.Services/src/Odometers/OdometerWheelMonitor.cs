using System;
using Rabbit2.Resources;

namespace Rabbit2.Services.Odometers
{
    /// <summary>
    /// Compares the metres counted by the two box sensors over each WindowMetres of travel. When
    /// they differ by more than AlertPercent, Status shows the difference (an empty Status hides
    /// the alert). As AppSettings.WheelsMonitorMode says, FastWheel trusts the sensor that counted
    /// more and SlowWheel the one that counted less: the other sensor's Km gets the difference.
    /// OnlyAlert only shows it and Disabled clears it. Every evaluation raises OnDataUpdated.
    /// </summary>
    public class OdometerWheelMonitor : Odometer
    {
        const decimal WindowMetres = 200m;
        const decimal AlertPercent = 3m;

        decimal metresS1;
        decimal metresS2;

        public void CalcUpdate(object sender, PulsesUpdate e)
        {
            lock (this)
            {
                var mode = AppSettings.WheelsMonitorMode;
                if (mode == WheelsMonitorModes.Disabled)
                {
                    metresS1 = 0;
                    metresS2 = 0;
                    Status = "";
                    TriggerDataUpdated(Km, 0);
                    return;
                }

                metresS1 += e.metresS1;
                metresS2 += e.metresS2;
                decimal mean = (metresS1 + metresS2) / 2;
                if (mean < WindowMetres) return;

                // Positive when sensor 1 counted more, e.g. 206 m against 200 m gives +2.96%.
                decimal diffPercent = (metresS1 - metresS2) * 100 / mean;
                string status = "";
                if (Math.Abs(diffPercent) > AlertPercent)
                {
                    status = $"{Texts.WheelsMonitor}: S1 {metresS1:f0} m, S2 {metresS2:f0} m ({diffPercent:+0.0;-0.0}%)";
                    var box = sender as OdometerPulseBase;
                    if (box != null && mode != WheelsMonitorModes.OnlyAlert)
                    {
                        bool s1Trusted = (mode == WheelsMonitorModes.FastWheel) == (metresS1 > metresS2);
                        Odometer corrected = s1Trusted ? box.S2Odometer : box.S1Odometer;
                        decimal kmDiff = (s1Trusted ? metresS1 - metresS2 : metresS2 - metresS1) / 1000;
                        lock (corrected)
                        {
                            corrected.Km += kmDiff;
                        }
                        corrected.TriggerDataUpdated(corrected.Km, kmDiff);
                        status += " | " + (mode == WheelsMonitorModes.FastWheel ? Texts.FastWheel : Texts.SlowWheel);
                    }
                }
                metresS1 = 0;
                metresS2 = 0;
                Status = status;
                TriggerDataUpdated(Km, 0);
            }
        }
    }
}
