using System;
using System.Collections.ObjectModel;

namespace Rabbit2.Services.Models
{
    /// <summary>
    /// The sub-stages of a stage, in driving order.
    /// </summary>
    public class SubStages<T> : ObservableCollection<T> where T : SubStageExtended
    {
        /// <summary>
        /// Rebuilds the data that is not saved: Number 1..Count, KmPartial and KmAcumulated, TimeIni
        /// and TimeFin chained from the durations, the Previous/Next links, and ZeroOnStart for rows
        /// whose KmIni is 0.
        /// </summary>
        public void CalculateExtendedData()
        {
            decimal kmAcumulated = 0;
            for (int i = 0; i < Count; i++)
            {
                var subStage = this[i];
                subStage.Number = i + 1;
                subStage.Previous = i > 0 ? this[i - 1] : null;
                subStage.Next = i + 1 < Count ? this[i + 1] : null;
                subStage.ZeroOnStart = subStage.KmIni == 0;

                subStage.KmPartial = (subStage.KmFin - subStage.KmIni) ?? 0;
                kmAcumulated += subStage.KmPartial;
                subStage.KmAcumulated = kmAcumulated;

                subStage.TimeIni = i > 0 ? this[i - 1].TimeFin : TimeSpan.Zero;
                subStage.TimeFin = subStage.TimeIni + subStage.Duration;
            }
        }
    }
}
