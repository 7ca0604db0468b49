/*
 * Sub-stage kinds with fixed integer values, of which RoadBook produces only Link, Speed and
 * Neutral.
 */
namespace Rabbit2.Services.Models
{
    public enum SubStageType
    {
        Link = 0,
        Speed = 1,
        Neutral = 2,
        TablaKm = 3,
        TableTime = 4
    }
}
