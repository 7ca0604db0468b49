/*
 * Contract for a server that starts, stops, sends text notifications and raises an event when a
 * new client connects.
 */
using System;

namespace Rabbit2.Services.CrossInterfaces
{
    public interface ICrossBleServer
    {
        void Start();
        void Notify(string msg);
        void Stop();
        event EventHandler NewClientConnected;
    }
}
