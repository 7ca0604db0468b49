// Stand-in for the Plugin.BLE package: connection settings for a Bluetooth LE device.
namespace Plugin.BLE.Abstractions
{
    public struct ConnectParameters
    {
        readonly bool autoConnect;
        readonly bool forceBleTransport;

        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
            this.autoConnect = autoConnect;
            this.forceBleTransport = forceBleTransport;
        }
    }

    public enum ConnectionInterval
    {
        High
    }
}
