/*
 * Connection states with fixed integer values, running from not connected to connected.
 */
namespace Rabbit2.Services.Odometers
{
    public enum ConnectionStatus
    { 
        NotConnected = 0,
        Connecting = 1,
        Connected = 2
    }
}
