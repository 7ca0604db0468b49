/*
 * Contract for a Bluetooth link that lists bonded device names, connects by name with an optional
 * Guid and exposes incoming data as a Stream; two flags report connection state.
 */
using System;
using System.IO;

namespace Rabbit2.Services.CrossInterfaces
{
    public interface ICrossBluetoothV2
    {
        Stream GetInputStream();
        bool isConnecting { get; set; }
        bool isConnected { get; set; }

        void Connect(string deviceName);
        void Connect(string deviceName, Guid myUUID);
        string[] GetBondedDevices();
    }
}
