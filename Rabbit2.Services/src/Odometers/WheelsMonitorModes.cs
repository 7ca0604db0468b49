/*
 * Wheel monitor modes with fixed values 0 to 3, with Disabled as the last.
 */
namespace Rabbit2.Services.Odometers
{
    public enum WheelsMonitorModes
    {
        FastWheel = 0,
        SlowWheel = 1,
        OnlyAlert = 2,
        Disabled = 3
    }
}
