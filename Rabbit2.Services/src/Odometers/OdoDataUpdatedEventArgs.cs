/*
 * Carries one odometer update to OnDataUpdated listeners: the Km it reached and the distance this
 * update added.
 */
using System;

namespace Rabbit2.Services.Odometers
{
    public class OdoDataUpdatedEventArgs : EventArgs
    {
        public decimal NewKmValue { get; }
        /// <summary>
        /// From GpsOdometer this is metres times R over 1000, e.g. 12 m with R 1 gives 0.012.
        /// </summary>
        public decimal KmDiff { get; }

        public OdoDataUpdatedEventArgs(decimal newKmValue, decimal kmDiff)
        {
            NewKmValue = newKmValue;
            KmDiff     = kmDiff;
        }
    }
}
