/*
 * A checkpoint's position, optional bearing, radius tolerance, optional date and an image type
 * code.
 */
using System;

namespace TalvaLio.Common.Models
{
    public class Pc
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float? Bearing { get; set; }
        public double RadioTolerance { get; set; }
        public DateTime? PcDate { get; set; }
        public int ImageType { get; set; }
    }
}
