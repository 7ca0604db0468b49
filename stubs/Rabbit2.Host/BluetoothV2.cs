// Part of the host stand-in: the phone's classic Bluetooth (ICrossBluetoothV2); it prints what it is asked and has no bonded devices.
using System;
using System.IO;
using Rabbit2.Services.CrossInterfaces;

namespace Rabbit2.Host
{
    public class BluetoothV2 : ICrossBluetoothV2
    {
        public bool isConnecting { get; set; }
        public bool isConnected { get; set; }

        public void Connect(string deviceName)
        {
            Console.WriteLine("[bluetooth] connect " + deviceName);
            throw new IOException("No bonded device named " + deviceName);
        }

        public void Connect(string deviceName, Guid myUUID)
        {
            Console.WriteLine("[bluetooth] connect " + deviceName + " " + myUUID);
            throw new IOException("No bonded device named " + deviceName);
        }

        public Stream GetInputStream()
        {
            return null;
        }

        public string[] GetBondedDevices()
        {
            Console.WriteLine("[bluetooth] list bonded devices: none");
            return new string[0];
        }
    }
}
