/*
 * Odometer source kinds, Gps plus three Rabbit variants, with fixed values 0 to 3.
 */
namespace Rabbit2.Services.Odometers
{
    public enum OdometerTypes
    {
        Gps = 0,
        RabbitBox = 1,
        RabbitPilot = 2,
        RabbitTest = 3
    }
}
