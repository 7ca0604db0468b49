/*
 * Holds per-stretch counts of pending and calculated items.
 */
namespace TalvaLio.Common.Models
{
    public class ApiPendingStretchesModel
    {
        public int Id { get; set; }
        public int PendingQtd { get; set; }
        public int Calculated { get; set; }
    }
}
