/*
 * Race timing sent as JSON, with times stored as nullable tick counts. The JsonIgnore TimeSpan
 * getters convert each count back on read and stay out of serialization. This way only the Int64
 * fields travel, and a missing count stays null instead of becoming zero.
 */
using System;
using Newtonsoft.Json;

namespace TalvaLio.Common.Models
{
    public class RaceDataModel
    {
        public int MitType { get; set; }
        public Int64? StartTimeTicks { get; set; }
        public Int64? FinishTimeTicks { get; set; }
        public Int64? ExtraLimitTimeTicks { get; set; }

        /// <summary>
        /// Ticks are 100 ns units, so StartTimeTicks of 36,000,000,000 reads back as 01:00:00.
        /// </summary>
        [JsonIgnore]
        public TimeSpan? StartTime { get
            {
                if (StartTimeTicks.HasValue)
                    return TimeSpan.FromTicks(StartTimeTicks.Value);
                return null;
            }
        }

        [JsonIgnore]
        public TimeSpan? FinishTime
        {
            get
            {
                if (FinishTimeTicks.HasValue)
                    return TimeSpan.FromTicks(FinishTimeTicks.Value);
                return null;
            }
        }

        [JsonIgnore]
        public TimeSpan? ExtraLimitTime
        {
            get
            {
                if (ExtraLimitTimeTicks.HasValue)
                    return TimeSpan.FromTicks(ExtraLimitTimeTicks.Value);
                return null;
            }
        }
    }
}
