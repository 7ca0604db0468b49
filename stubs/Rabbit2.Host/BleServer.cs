// Part of the host stand-in: the phone's Bluetooth LE server (ICrossBleServer); it prints what it is asked to notify. No client connects.
using System;
using Rabbit2.Services.CrossInterfaces;

namespace Rabbit2.Host
{
    public class BleServer : ICrossBleServer
    {
        public event EventHandler NewClientConnected;

        public void Start()
        {
            Console.WriteLine("[ble server] start");
        }

        public void Notify(string msg)
        {
            Console.WriteLine("[ble server] notify " + msg);
        }

        public void Stop()
        {
            Console.WriteLine("[ble server] stop");
        }
    }
}
