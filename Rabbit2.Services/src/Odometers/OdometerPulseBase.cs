using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Rabbit2.Services.Helpers;

namespace Rabbit2.Services.Odometers
{
    /// <summary>
    /// Reads the sensor box over a stream (Bluetooth, TCP), a UDP client or BLE fragments
    /// (EnqueueMsgPart) and turns its messages into distance on S1Odometer and S2Odometer.
    /// Wire format: ASCII messages, each ended by '|' (line breaks are dropped), fields split by
    /// ';', the first field being the MessageTypes number. "0;p1;p2;ms|" is a pulse message: p1
    /// and p2 pulses counted by sensor 1 and 2 over the last ms milliseconds. "7|" to "12|" are
    /// the buttons Lap, Ckm, Up, Down, Up10 and Down10. Other types are ignored.
    /// Km grows by pulses * R / 1000 (R in metres per pulse) and Speed is pulses * R * 3600 / ms.
    /// </summary>
    public class OdometerPulseBase
    {
        public Odometer S1Odometer { get; }
        public Odometer S2Odometer { get; }
        public ConnectionStatus ConnectionStatus { get; set; }

        public event EventHandler<PulsesUpdate> OnPulsesUpdate;
        public event EventHandler<MessageTypes> OnBoxMessage;

        readonly CultureInfo _enUS = new CultureInfo("en-US");
        /// <summary>
        /// Filled by the receivers and drained by TreatMessages; every access goes through
        /// lock(msgQueue).
        /// </summary>
        protected Queue<string> msgQueue = new Queue<string>();
        /// <summary>
        /// Raised on every connect and disconnect, so the loops of an earlier link end.
        /// </summary>
        volatile int connectionId;
        Stream stream;
        MyUdpClient udpClient;

        public OdometerPulseBase(Odometer s1Odometer, Odometer s2Odometer, decimal rs1, decimal rs2)
        {
            S1Odometer = s1Odometer;
            S2Odometer = s2Odometer;
            S1Odometer.R = rs1;
            S2Odometer.R = rs2;
            ConnectionStatus = ConnectionStatus.NotConnected;
        }

        /// <summary>
        /// Drops any earlier link; the subclass then picks the transport from the id.
        /// </summary>
        public virtual void Connect(string id)
        {
            Disconnect();
        }

        /// <summary>
        /// Reads the stream on a worker task; a null stream (BLE) leaves the data to EnqueueMsgPart.
        /// </summary>
        protected void Connect(Stream stream)
        {
            int id = StartConnection();
            this.stream = stream;
            if (stream != null)
                Task.Run(() => ReceiveStream(stream, id));
        }

        protected void Connect(MyUdpClient udp)
        {
            StartConnection();
            udpClient = udp;
            udpClient.DataReceived -= UdpClient_DataReceived;
            udpClient.DataReceived += UdpClient_DataReceived;
        }

        public virtual void Disconnect()
        {
            connectionId++;
            try
            {
                if (udpClient != null)
                    udpClient.DataReceived -= UdpClient_DataReceived;
                stream?.Dispose();
            }
            catch (Exception) { }
            stream = null;
            UpdateConnectionStatus(ConnectionStatus.NotConnected);
        }

        /// <summary>
        /// Shows the connection status name as text on both sensor views.
        /// </summary>
        public void UpdateConnectionStatus()
        {
            string connectionStatus = Rabbit2.Resources.Texts.ResourceManager.GetString(ConnectionStatus.ToString());
            S1Odometer.Status = connectionStatus;
            S2Odometer.Status = connectionStatus;
        }

        protected void UpdateConnectionStatus(ConnectionStatus status)
        {
            ConnectionStatus = status;
            UpdateConnectionStatus();
        }

        protected void EnqueueMsgPart(string msgPart)
        {
            lock (msgQueue)
            {
                msgQueue.Enqueue(msgPart);
            }
        }

        private int StartConnection()
        {
            int id = ++connectionId;
            lock (msgQueue)
            {
                msgQueue.Clear();
            }
            UpdateConnectionStatus(ConnectionStatus.Connected);
            Task.Run(() => TreatMessages(id));
            return id;
        }

        private void UdpClient_DataReceived(object sender, string e)
        {
            EnqueueMsgPart(e);
        }

        /// <summary>
        /// A read of 0 bytes or a read error means the box has gone, so the link is NotConnected.
        /// </summary>
        private void ReceiveStream(Stream stream, int id)
        {
            byte[] readBuffer = new byte[512];
            while (id == connectionId && ConnectionStatus == ConnectionStatus.Connected)
            {
                int lengthMsg = 0;
                try
                {
                    lengthMsg = stream.Read(readBuffer, 0, readBuffer.Length);
                }
                catch (Exception) { }

                if (lengthMsg <= 0)
                {
                    if (id == connectionId)
                        UpdateConnectionStatus(ConnectionStatus.NotConnected);
                    break;
                }
                EnqueueMsgPart(Encoding.UTF8.GetString(readBuffer, 0, lengthMsg));
            }
        }

        /// <summary>
        /// Joins the fragments and splits them on '|', as RabbitPilotClient does; text after the
        /// last '|' waits for later fragments.
        /// </summary>
        private void TreatMessages(int id)
        {
            string msg = "";

            while (id == connectionId && ConnectionStatus == ConnectionStatus.Connected)
            {
                string msgPart = null;
                lock (msgQueue)
                {
                    if (msgQueue.Count > 0)
                        msgPart = msgQueue.Dequeue();
                }

                if (msgPart == null)
                {
                    Task.Delay(5).Wait();
                    continue;
                }

                msg += msgPart.Replace("\n", "").Replace("\r", "");
                var separatorIndex = msg.IndexOf('|');
                while (separatorIndex > -1)
                {
                    string msgObj = msg.Substring(0, separatorIndex);
                    msg = msg.Remove(0, separatorIndex + 1);
                    try
                    {
                        if (!String.IsNullOrWhiteSpace(msgObj))
                            TreatBoxMessage(msgObj);
                    }
                    catch (Exception e)
                    {
                        Dictionary<string, string> errProperties = new Dictionary<string, string> { { "msgObj", msgObj } };
                        ErrorLogger.TrackError(new Exception("Error parsing box message", e), errProperties);
                    }
                    separatorIndex = msg.IndexOf('|');
                }
            }
        }

        private void TreatBoxMessage(string msg)
        {
            string[] values = msg.Split(';');
            MessageTypes msgType = (MessageTypes)Convert.ToInt32(values[0], _enUS);
            switch (msgType)
            {
                case MessageTypes.Pulse:
                    if (values.Length == 4)
                        MsgPulse(Convert.ToDecimal(values[1], _enUS), Convert.ToDecimal(values[2], _enUS), Convert.ToDecimal(values[3], _enUS));
                    break;
                case MessageTypes.Lap:
                case MessageTypes.Ckm:
                case MessageTypes.Up:
                case MessageTypes.Down:
                case MessageTypes.Up10:
                case MessageTypes.Down10:
                    OnBoxMessage?.Invoke(this, msgType);
                    break;
                default:
                    break;
            }
        }

        private void MsgPulse(decimal pulsesS1, decimal pulsesS2, decimal milliseconds)
        {
            var update = new PulsesUpdate()
            {
                metresS1 = pulsesS1 * S1Odometer.R,
                metresS2 = pulsesS2 * S2Odometer.R,
            };
            update.speedS1 = AddPulses(S1Odometer, pulsesS1, update.metresS1, milliseconds);
            update.speedS2 = AddPulses(S2Odometer, pulsesS2, update.metresS2, milliseconds);
            OnPulsesUpdate?.Invoke(this, update);
        }

        /// <summary>
        /// For example 10 pulses with R 1.25 over 500 ms add 0.0125 km at 90 km/h.
        /// </summary>
        private decimal AddPulses(Odometer odometer, decimal pulses, decimal metres, decimal milliseconds)
        {
            decimal kmDiff = metres / 1000;
            lock (odometer)
            {
                odometer.PulsesTotal += pulses;
                odometer.Km += kmDiff;
            }
            odometer.Speed = milliseconds > 0 ? metres * 3600 / milliseconds : decimal.Zero;
            odometer.Status = $"{DateTimeService.Now.ToString("HH:mm:ss.f")} | Km[{odometer.Km:f3}]";
            odometer.LastPulseUpdate = DateTime.Now;
            odometer.TriggerDataUpdated(odometer.Km, kmDiff);
            return odometer.Speed;
        }
    }
}
