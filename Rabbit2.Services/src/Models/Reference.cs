/*
 * Plain data for one point along a stage: distance, GPS position, tulip content and flags, with no
 * logic of its own.
 */
namespace Rabbit2.Services.Models
{
    public class Reference
    {
        public Reference()
        {
        }
        public int Number { get; set; }
        public decimal Km { get; set; }
        public decimal Parcial { get; set; }
        public bool Exac { get; set; }
        /// <summary>
        /// Stage.GetRefByKm filters on this only when some reference has a non-null, non-zero
        /// value.
        /// </summary>
        public int? SubStageNumber { get; set; }
        public bool Zero { get; set; }
        public int Decimals { get; set; }
        public bool RefXXX { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Bearing { get; set; }
        public float Accuracy { get; set; }
        public bool CreatedInsideApp { get; set; }
        public string TulipImages { get; set; }
        public string Info { get; set; }
        public bool AutoAdjustByGpsPosition { get; set; }
        public int Radio { get; set; }
    }
}
