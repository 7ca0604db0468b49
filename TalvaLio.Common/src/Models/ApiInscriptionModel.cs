/*
 * Property bag for an inscription: its number, retirement flag, current stretch, a passed-device
 * count and a recalculation flag.
 */
namespace TalvaLio.Common.Models
{
    public class ApiInscriptionModel
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public int Number { get; set; }
        public bool Retired { get; set; }
        public int RunningStretchId { get; set; }
        public string RunningStretchName { get; set; }
        public int DevicesPassedOnLastPc { get; set; }
        public bool NeedRecalcNow { get; set; }
    }
}
