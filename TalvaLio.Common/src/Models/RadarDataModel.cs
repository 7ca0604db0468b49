/*
 * Radar definitions for the app: a speed limit and a display flag per radar, plus shapes that
 * point back to their radar by RadarId and hold polygon points as a string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalvaLio.Common.Models
{
    public class RadarDataModel
    {
        public int Id { get; set; }
        public int MaxSpeed { get; set; }
        public bool ShowMaxSpeedInApp { get; set; }
        public List<RadarShapeDataModel> Shapes { get; set; }
    }

    public class RadarShapeDataModel
    {
        public int Id { get; set; }
        public int RadarId { get; set; }
        public string PolygonPoints { get; set; }
    }
}
