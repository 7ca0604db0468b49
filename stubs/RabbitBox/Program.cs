// Stand-in for the Rabbit Connect sensor box: listens on 127.0.0.1:11912 (TCP) and sends the box's pulse and button messages.
//
// Each line read from standard input becomes one message, sent to every connected client (a line
// waits until a client is connected):
//   P <pulses1> <pulses2> [ms]   pulses counted by sensor 1 and sensor 2 since the previous P line;
//                                ms is the time they span, by default the real milliseconds since
//                                the previous P line (or since start)          -> "0;p1;p2;ms|"
//   LAP, CKM, UP, DOWN, UP10, DOWN10   a button press (any case)             -> "7|" ... "12|"
// Empty lines and lines starting with '#' are skipped. Each message sent is echoed to standard
// output. When standard input ends, the clients are closed and the program exits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

var listener = new TcpListener(IPAddress.Loopback, 11912);
listener.Start();
var clients = new List<TcpClient>();
var clientConnected = new ManualResetEventSlim(false);

new Thread(() =>
{
    while (true)
    {
        TcpClient client;
        try { client = listener.AcceptTcpClient(); } catch { return; }
        lock (clients) clients.Add(client);
        Console.Error.WriteLine("RabbitBox: client connected");
        clientConnected.Set();
    }
}) { IsBackground = true }.Start();

var sinceLastPulse = Stopwatch.StartNew();
string line;
while ((line = Console.ReadLine()) != null)
{
    string msg;
    try
    {
        msg = ToMessage(line.Trim(), sinceLastPulse);
    }
    catch (Exception)
    {
        Console.Error.WriteLine("RabbitBox: invalid line: " + line);
        continue;
    }
    if (msg == null) continue;

    byte[] data = Encoding.ASCII.GetBytes(msg);
    bool sent = false;
    while (!sent)
    {
        clientConnected.Wait();
        lock (clients)
        {
            foreach (var client in clients.ToArray())
            {
                try
                {
                    client.GetStream().Write(data, 0, data.Length);
                    sent = true;
                }
                catch (Exception)
                {
                    clients.Remove(client);
                    client.Dispose();
                }
            }
            if (clients.Count == 0) clientConnected.Reset();
        }
    }
    Console.WriteLine(msg);
}

lock (clients)
{
    foreach (var client in clients) client.Dispose();
}
listener.Stop();

static string ToMessage(string line, Stopwatch sinceLastPulse)
{
    if (line.Length == 0 || line.StartsWith("#")) return null;
    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (parts[0].ToUpperInvariant())
    {
        case "P":
            int pulses1 = int.Parse(parts[1], CultureInfo.InvariantCulture);
            int pulses2 = int.Parse(parts[2], CultureInfo.InvariantCulture);
            long ms = parts.Length > 3 ? long.Parse(parts[3], CultureInfo.InvariantCulture) : sinceLastPulse.ElapsedMilliseconds;
            sinceLastPulse.Restart();
            return $"0;{pulses1};{pulses2};{ms}|";
        case "LAP": return "7|";
        case "CKM": return "8|";
        case "UP": return "9|";
        case "DOWN": return "10|";
        case "UP10": return "11|";
        case "DOWN10": return "12|";
        default: throw new FormatException(line);
    }
}
