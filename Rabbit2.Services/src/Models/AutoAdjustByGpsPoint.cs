/*
 * Holds one GPS point together with a km value and a distance; it has no logic of its own.
 */
namespace Rabbit2.Services.Models
{
    class AutoAdjustByGpsPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public decimal Km { get; set; }
        public double Distance { get; set; }
    }
}
