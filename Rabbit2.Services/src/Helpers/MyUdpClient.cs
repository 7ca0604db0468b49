using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Rabbit2.Services.Helpers
{
    /// <summary>
    /// A UDP socket bound to one local port. Start binds it and raises DataReceived with each
    /// datagram as text; Stop closes it, and a later Start binds it again.
    /// </summary>
    public class MyUdpClient
    {
        readonly int port;
        UdpClient udpClient;

        public event EventHandler<string> DataReceived;

        public MyUdpClient(int port)
        {
            this.port = port;
        }

        public void Start()
        {
            if (udpClient != null) return;
            var client = new UdpClient(port);
            udpClient = client;
            Task.Run(() => Receive(client));
        }

        public void Stop()
        {
            var client = udpClient;
            udpClient = null;
            client?.Close();
        }

        public void Send(IPEndPoint destination, byte[] data)
        {
            udpClient.Send(data, data.Length, destination);
        }

        /// <summary>
        /// Runs until Stop closes this socket; an error in a handler does not end it.
        /// </summary>
        private void Receive(UdpClient client)
        {
            while (client == udpClient)
            {
                try
                {
                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receiveBytes = client.Receive(ref remoteEP);
                    if (client == udpClient)
                        DataReceived?.Invoke(this, Encoding.UTF8.GetString(receiveBytes, 0, receiveBytes.Length));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
