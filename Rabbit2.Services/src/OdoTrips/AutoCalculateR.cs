/*
 * Collects pairs of adjusted metres and kilometres travelled, storing each pair's metres-per-km
 * ratio, and averages those ratios on request. Add, CalcR and Reset all lock the same instance, so
 * samples added on one thread cannot interleave with a read or clear on another. Reset empties all
 * three lists together, which keeps their indexes aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rabbit2.Services.OdoTrips
{
    public class AutoCalculateR
    {
        public List<decimal> lMetrosAjustados;
        public List<decimal> lKmRodados;
        public List<decimal> lmpkm;

        public AutoCalculateR()
        {
            lMetrosAjustados = new List<decimal>();
            lKmRodados = new List<decimal>();
            lmpkm = new List<decimal>();
        }

        internal void Add(decimal metrosAjustados, decimal kmRodados)
        {
            decimal kmFilter = AppSettings.CalcRFilter;
            // A sample is kept only if km is positive, which also keeps the division from dividing
            // by zero, and the absolute adjustment is within CalcRFilter. For example, with a
            // filter of 50, adding -30 m over 2 km stores a ratio of -15.
            if (kmRodados > 0 && Math.Abs(metrosAjustados) <= kmFilter)
            {
                lock (this)
                {
                    try
                    {
                        lMetrosAjustados.Add(metrosAjustados);
                        lKmRodados.Add(kmRodados);
                        lmpkm.Add(metrosAjustados / kmRodados);
                    }
                    catch { }
                }
            }
        }

        public decimal CalcR()
        {
            decimal result = 0;
            lock (this)
            {
                try
                {
                    var lmpkmFiltered = new List<decimal>();
                    for (int i = 0; i < lmpkm.Count; i++)
                    {
                        lmpkmFiltered.Add(lmpkm[i]);
                    }
                    // With no samples the result stays 0.
                    if (lmpkmFiltered.Count > 1)
                    {
                        result = lmpkmFiltered.Average();
                    }
                    else if (lmpkmFiltered.Count == 1)
                    {
                        result = lmpkmFiltered[0];
                    }
                }
                catch {}
            }
            return result;
        }

        public void Reset()
        {
            lock (this)
            {
                try
                {
                    lMetrosAjustados.Clear();
                    lKmRodados.Clear();
                    lmpkm.Clear();
                }
                catch { }
            }
        }
    }
}
