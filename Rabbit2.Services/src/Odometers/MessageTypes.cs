/*
 * Message kinds numbered 0 to 12 in declaration order, with Invalid as the last value, 13.
 */
namespace Rabbit2.Services.Odometers
{
    public enum MessageTypes
    {
        Pulse = 0,
        PulseAndCoords = 1,
        OnlyCoords = 2,
        OnlyCoords1 = 3,
        OnlyCoords2 = 4,
        CoordsPlus = 5,
        CoordsInject = 6,
        Lap = 7,
        Ckm = 8,
        Up = 9,
        Down = 10,
        Up10 = 11,
        Down10 = 12,
	    Invalid = 13
    }
}
