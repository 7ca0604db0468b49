namespace TalvaLio.Common
{
    public class Consts
    {
        public const int PcToleranceInMts = 50;
        public const int PcToleranceMinutes = 10;
        public const float BearingTolerance = 45;
        /// <summary>
        /// Decimal form of the 50 m tolerance, expressed in kilometres: 5 / 100M gives 0.05.
        /// </summary>
        public static decimal PcToleranceInKms => 5 / 100M;

        public const decimal MaxMetersPcDistanceInMts = 30;
        /// <summary>
        /// Kilometre form of the 30 m limit: 3 / 100M gives 0.03.
        /// </summary>
        public static decimal MaxMetersPcDistanceInKms => 3 / 100M;

        /// <summary>
        /// Returns null for every race other than the single id checked below.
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
