/*
 * Shared tolerance constants for checkpoint matching, their kilometre conversions, and a per-race
 * lookup of an app home URL.
 */
namespace TalvaLio.Common
{
    public class Consts
    {
        /// <summary>
        /// PcToleranceInKms divides this by 1000M, giving 0.05 km; the M suffix makes it decimal
        /// division, so the result isn't truncated to 0.
        /// </summary>
        public const int PcToleranceInMts = 50;
        public const int PcToleranceMinutes = 10;
        public const float BearingTolerance = 45;
        /// <summary>
        /// The checkpoint tolerance in kilometres.
        /// </summary>
        public static decimal PcToleranceInKms => PcToleranceInMts / 1000M;

        /// <summary>
        /// Being decimal, 30 / 1000 in MaxMetersPcDistanceInKms stays fractional and gives 0.03 km.
        /// </summary>
        public const decimal MaxMetersPcDistanceInMts = 30;
        /// <summary>
        /// The checkpoint distance limit in kilometres.
        /// </summary>
        public static decimal MaxMetersPcDistanceInKms => MaxMetersPcDistanceInMts / 1000;

        /// <summary>
        /// Only raceId 2504 yields a URL; every other id returns null, so callers must handle null.
        /// </summary>
        public static string GetAppHomeUrl(int raceId)
        {
            if (raceId == 2504)
            {
                return "https://www.rallyhome.example/Home/AppHome/" + raceId;
            }
            return null;
        }
    }
}
