/*
 * Per-checkpoint timing result, with nullable lost points, lost flag, pass and theoretical times,
 * and distance.
 */
using System;
#pragma warning disable CS8632

namespace TalvaLio.Common.Models
{
    public class ApiPcsTimesModel
    {
        public int Id { get; set; }
        public PcTypes PcType { get; set; }
        public double? LostPoints { get; set; }
        public bool? LostPc { get; set; }
        public string? LostPcType { get; set; }

        public DateTime? PassTime { get; set; }
        public DateTime? TheoricTime { get; set; }

        public double? PcDistance { get; set; }
    }
}
