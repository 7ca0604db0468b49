/*
 * Connects this device, as a pilot display, to a remote pilot server over UDP, classic Bluetooth
 * (bonded devices on Android) or Bluetooth LE. It copies the data the server sends into the local
 * odometer, the regularity data and the trip counters. Every receive path pushes raw text chunks
 * into one locked queue. When the status first turns Connected, a background loop drains that
 * queue, joins the chunks, splits out messages at '|' and dispatches each one by its first
 * character. That loop and the classic Bluetooth reader run only while ConnectionStatus stays
 * Connected, so setting any other status ends them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Rabbit2.Services.Odometers;

namespace Rabbit2.Services.Odometers
{
    public class RabbitPilotClient : IDisposable 
    {
        IPEndPoint udpServerEP = null;
        UdpClient udpClient = null;
        /// <summary>
        /// This is true while a BeginReceive chain is pending. UpdDataReceived clears it when a
        /// receive fails, so the next ConnectUdp knows it must start a new chain.
        /// </summary>
        bool udpReceiving = false;

        IAdapter adapter;
        /// <summary>
        /// The BLE notify characteristic that ConnectBLE found; it is null on the other transports.
        /// Disconnect() reaches the BLE device through its service.
        /// </summary>
        ICharacteristic serialPort = null;
        /// <summary>
        /// Named BLE devices from the latest scan, at most one per name. ScanServers replaces this
        /// list before each scan, and Connect searches it.
        /// </summary>
        List<IDevice> devices;
        ICrossBluetoothV2 bt2;
        Stream objStreamBT2;
        public Odometer PilotOdometer { get; set; }
        public ConnectionStatus ConnectionStatus { get; set; }
        public string ConnectionType { get; set; }
        readonly CultureInfo _enUS = new CultureInfo("en-US");
        /// <summary>
        /// Holds raw text chunks from whichever transport is active. Writers lock it because
        /// receive callbacks and TreatMessages run on different threads.
        /// </summary>
        protected Queue<string> msgQueue = new Queue<string>(); 

        public RabbitPilotClient(Odometer pilotOdometer)
        {
            ConnectionStatus = ConnectionStatus.NotConnected;
            PilotOdometer = pilotOdometer;

            PilotOdometer.R = 1;
            adapter = CrossBluetoothLE.Current.Adapter;

            devices = new List<IDevice>();
            adapter.DeviceDiscovered += Adapter_DeviceDiscovered;

            adapter.ScanMode = ScanMode.LowLatency;
            // Each scan stops after 5000 ms. That limits how long ScanServers blocks while it
            // waits on StartScanningForDevicesAsync.
            adapter.ScanTimeout = 5000;

            bt2 = Xamarin.Forms.DependencyService.Get<ICrossBluetoothV2>();
        }

        /// <summary>
        /// Keeps the first device seen under each name. Devices with no name, or with a name
        /// containing "RabbitBox", are dropped.
        /// </summary>
        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            if (e.Device == null) return;
            string devName = e.Device.Name;
            if (e.Device.Name == null) return;
            if (e.Device.Name.Contains("RabbitBox")) return;
            if (devices.Any(d => d.Name == devName)) return;
            devices.Add(e.Device);
        }

        /// <summary>
        /// Blocks until any running scan ends, checking every 500 ms, and then builds the list. On
        /// Android, bonded classic devices come first; errors there are logged and skipped. Names
        /// from a fresh BLE scan follow, and that scan also refills devices for Connect. A device
        /// that is both bonded and advertising can appear twice.
        /// </summary>
        public string[] ScanServers()
        {
            while (adapter.IsScanning)
                Task.Delay(500).Wait();
            List<string> list = new List<string>();
            
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                try
                {
                    var bonded = bt2.GetBondedDevices().Where(
                        b => b != null && !b.Contains("RabbitBox"));
                    list.AddRange(bonded);
                }
                catch (Exception ex)
                {
                    ErrorLogger.TrackError(ex);
                }
            }

            // The list is reset before the scan so that it holds only this scan's results.
            devices = new List<IDevice>();
            adapter.StartScanningForDevicesAsync().Wait();
            try
            {
                list.AddRange(devices.Select(d => d.Name));
            }
            catch (Exception e)
            {
                ErrorLogger.TrackError(e);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Picks the transport from the name. An "IP: " prefix means UDP, a name bonded on Android
        /// means classic Bluetooth (BT2), and any other name is looked up over BLE by name or by
        /// device Id. The status is Connecting until a path sets Connected or NotConnected.
        /// </summary>
        public void Connect(string deviceName)
        {
            UpdateConnectionStatus(ConnectionStatus.Connecting);

            if (deviceName.StartsWith("IP: "))
            {
                ConnectionType = "WiFi";
                ConnectUdp(deviceName);
                return;
            }

            string[] boundedDevices = bt2.GetBondedDevices();
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android &&
                boundedDevices.Any(d => d == deviceName))
            {
                ConnectionType = "BT2";
                ConnectBT2(deviceName);
                return;
            }

            ConnectionType = "BT4";
            if (adapter == null)
            {
                this.adapter = CrossBluetoothLE.Current.Adapter;
                if (adapter == null)
                {
                    UpdateConnectionStatus(ConnectionStatus.NotConnected);
                    throw new Exception("Bluetooth 4.0 not supported!");
                }
            }
            // Rescans so that devices is current. This blocks for up to the 5 s scan timeout.
            ScanServers();
            serialPort = null;
            IDevice device = devices.SingleOrDefault(d =>
                d.Name == deviceName || d.Id.ToString() == deviceName);
            if (device == null)
            {
                UpdateConnectionStatus(ConnectionStatus.NotConnected);
                throw new Exception("Device " + deviceName + " not found!");
            }

            ConnectBLE(deviceName, device);
        }

        /// <summary>
        /// Makes a plain connect attempt first and, if that throws, retries once with auto-connect
        /// over the BLE transport. On success it subscribes to notifications on the fff1
        /// characteristic, which carries the serial-style text stream.
        /// </summary>
        private void ConnectBLE(string deviceName, IDevice device)
        {
            try
            {
                 adapter.ConnectToDeviceAsync(device).Wait();
            }
            catch
            {
                try
                {
                    adapter.ConnectToDeviceAsync(device, new ConnectParameters(autoConnect: true, forceBleTransport: true)).Wait();
                    // MTU and connection-interval requests are made only on the auto-connect
                    // fallback path. The MTU request is not awaited.
                    device.RequestMtuAsync(50);
                    device.UpdateConnectionInterval(ConnectionInterval.High);
                }
                catch
                {
                    Disconnect();
                    throw new Exception("Can't connect to " + deviceName + "!");
                }
            }

            try
            {
                // Removing each handler before adding it keeps exactly one subscription per
                // handler across repeated connects.
                adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
                adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
                adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;

                Task.Delay(1000).Wait();
                foreach (var s in device.GetServicesAsync().Result)
                {
                    Task.Delay(50).Wait();
                    var chars = s.GetCharacteristicsAsync().Result;
                    if (chars == null) continue;
                    foreach (var ch in chars)
                        if (ch.Id == new System.Guid(RabbitPilotServer.RabbitBleNotifyCharacteristicGuid) ||
                            (ch.Uuid != null && ch.Uuid == RabbitPilotServer.RabbitBleNotifyCharacteristicGuid))
                        {
                            serialPort = ch;
                            break;
                        }

                    if (serialPort != null)
                    {
                        serialPort.ValueUpdated += SerialPort_ValueUpdated;
                        // StartUpdatesAsync is not awaited, so the status can become Connected
                        // before notifications are enabled.
                        serialPort.StartUpdatesAsync();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any error during service or characteristic discovery disconnects the device and
                // throws.
                Disconnect(device);
                throw new Exception("Error connecting to " + deviceName + "!");
            }

            if (serialPort == null)
            {
                Disconnect(device);
                throw new Exception("Can't find Rabbit port on " + deviceName + "!");
            }

            UpdateConnectionStatus(ConnectionStatus.Connected);
        }

        /// <summary>
        /// Sends a one-byte probe every 500 ms, up to five times. It succeeds once UpdDataReceived
        /// has seen any datagram and set Connected, and it fails after about 2.5 s without one. The
        /// server endpoint uses the same port number as the local bind.
        /// </summary>
        private void ConnectUdp(string deviceName)
        {
            udpServerEP = new IPEndPoint(IPAddress.Parse(deviceName.Replace("IP: ", "")), RabbitPilotServer.RabbitPilotUdpPort);

            // The socket is reused across reconnects because port 7532 can only be bound once.
            // This device's own pilot server holds the port too; as a pilot it has nothing to
            // send, so it is stopped before the first bind.
            if (udpClient == null)
                RabbitPilotServer.Instance?.Stop();
            if (udpClient == null)
                udpClient = new UdpClient(RabbitPilotServer.RabbitPilotUdpPort);
            // One receive chain at a time: a reconnect while it still runs starts no second one.
            if (!udpReceiving)
            {
                udpReceiving = true;
                udpClient.BeginReceive(UpdDataReceived, null);
            }
            for (int i = 0; i < 5; i++)
            {
                Task.Delay(500).Wait();
                if (ConnectionStatus == ConnectionStatus.Connected)
                    break;
                try
                {
                    // A send error is ignored, and the next round sends again.
                    udpClient.Send(new byte[] { 1 }, 1, udpServerEP);
                }
                catch
                {
                }
            }

            if (ConnectionStatus != ConnectionStatus.Connected)
            {
                UpdateConnectionStatus(ConnectionStatus.NotConnected);
                throw new Exception("No messages from " + deviceName);
            }
        }

        /// <summary>
        /// Any datagram read counts as proof of connection. Receiving is re-armed only after a
        /// successful read, so an exception here ends UDP reception without a status change until
        /// the next connect (the connection check makes one after 5 s without data) re-arms it.
        /// </summary>
        private void UpdDataReceived(IAsyncResult ar)
        {
            try
            {
                // EndReceive overwrites remoteEP with the sender's address. Datagrams from any
                // sender are accepted, not only from udpServerEP.
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, RabbitPilotServer.RabbitPilotUdpPort);
                Byte[] receiveBytes = udpClient.EndReceive(ar, ref remoteEP);
                // The first datagram switches the status to Connected, and that starts
                // TreatMessages.
                if (ConnectionStatus != ConnectionStatus.Connected)
                    UpdateConnectionStatus(ConnectionStatus.Connected);
                string receivedString = Encoding.UTF8.GetString(receiveBytes, 0, receiveBytes.Length);
                EnqueueMsgPart(receivedString);
                // Re-arms the receive for the next datagram only after this one has been queued.
                udpClient.BeginReceive(UpdDataReceived, null);
            }
            catch (Exception)
            {
                udpReceiving = false;
            }
        }

        private void SerialPort_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // Each BLE notification is trimmed of whitespace at both ends and queued as a single
            // chunk.
            string msg = e.Characteristic.StringValue.Trim();
            try
            {
                EnqueueMsgPart(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the status and refreshes the odometer's status text. Only a change into Connected
        /// starts a TreatMessages loop; a repeated Connected starts no second one.
        /// </summary>
        private void UpdateConnectionStatus(ConnectionStatus connectionStatus)
        {
            ConnectionStatus oldStatus = ConnectionStatus;
            ConnectionStatus = connectionStatus;
            UpdateConnectionStatus();

            if (connectionStatus == ConnectionStatus.Connected &&
                oldStatus != ConnectionStatus.Connected)
            {
                Task.Run(() => TreatMessages());
            }
        }


        /// <summary>
        /// Looks up the localized text named after the enum value and prefixes the transport. For
        /// example, "BT4" with Connecting gives "BT4: " followed by the Connecting text. Connect
        /// sets this text before it sets ConnectionType, so the first Connecting text carries the
        /// previous transport or no prefix.
        /// </summary>
        public void UpdateConnectionStatus()
        {
            string connectionStatus = Rabbit2.Resources.Texts.ResourceManager.GetString(ConnectionStatus.ToString());
            PilotOdometer.Status = (string.IsNullOrEmpty(ConnectionType) ? "" : ConnectionType + ": ") + connectionStatus;
        }

        /// <summary>
        /// Neither adapter handler checks which device the event is about, so any lost device on
        /// the adapter sets NotConnected.
        /// </summary>
        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            UpdateConnectionStatus(ConnectionStatus.NotConnected);
            if (serialPort != null)
                serialPort.ValueUpdated -= SerialPort_ValueUpdated;
        }

        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            UpdateConnectionStatus(ConnectionStatus.NotConnected);
            if (serialPort != null)
                serialPort.ValueUpdated -= SerialPort_ValueUpdated;
        }

        /// <summary>
        /// Finds the BLE device through the notify characteristic's service; with no BLE link it
        /// passes null and only sets NotConnected. That stops TreatMessages and the BT2 reader. The
        /// UDP receive chain keeps running, though, so the next datagram sets Connected again.
        /// </summary>
        public void Disconnect()
        {
            if (serialPort != null && serialPort.Service != null)
                Disconnect(serialPort.Service.Device);
            else
                Disconnect(null);
        }
        /**
         * Do a full disconnect of a BLE device
         */
        public void Disconnect(IDevice device)
        {
            try
            {
                if (serialPort != null)
                    serialPort.ValueUpdated -= SerialPort_ValueUpdated;
                // DisconnectDeviceAsync is not awaited.
                if (adapter != null && device != null)
                    adapter.DisconnectDeviceAsync(device);
            }
            catch (Exception e)
            {
                ErrorLogger.TrackError(e);
            }

            // The status is set to NotConnected even when the disconnect attempt threw.
            UpdateConnectionStatus(ConnectionStatus.NotConnected);
        }

        /// <summary>
        /// Opens a classic Bluetooth link to the bonded device using a fixed service UUID. The
        /// status becomes Connected before the reader starts, because ReceiveBT2 loops only while
        /// the status is Connected; this also starts TreatMessages. Any failure sets NotConnected
        /// and rethrows.
        /// </summary>
        private void ConnectBT2(string deviceName)
        {
            try
            {
                Guid uuidGuid = new Guid("97A77A57-DEBE-46E5-B465-F4B16DB0CD7B");
                bt2.Connect(deviceName, uuidGuid);
                UpdateConnectionStatus(ConnectionStatus.Connected);
                objStreamBT2 = bt2.GetInputStream();
                Task.Run(() => ReceiveBT2());
            }
            catch (Exception e)
            {
                UpdateConnectionStatus(ConnectionStatus.NotConnected);
                throw (e);
            }
        }

        /// <summary>
        /// Reads up to 512 bytes per pass, queues them as UTF-8 text and pauses 10 ms between
        /// reads. A read error sets the status directly, without refreshing the status text, and
        /// ends the loop; TreatMessages then stops too.
        /// </summary>
        protected virtual void ReceiveBT2()
        {
            while (objStreamBT2 != null && ConnectionStatus == ConnectionStatus.Connected)
            {
                byte[] readBuffer = new byte[512];
                int lenghtMsg = 0;
                try
                {                    
                    try
                    {
                        lenghtMsg = objStreamBT2.Read(readBuffer, 0, 512);
                    }
                    catch (Exception)
                    {
                        ConnectionStatus = ConnectionStatus.NotConnected;
                        break;
                    }

                    string msg = Encoding.UTF8.GetString(readBuffer, 0, lenghtMsg);
                    EnqueueMsgPart(msg);
                }
                catch (Exception)
                {
                }
                Task.Delay(10).Wait();
            }
        }

        
        private void EnqueueMsgPart(string msgPart)
        {
            lock (msgQueue)
            {
                try
                {
                    msgQueue.Enqueue(msgPart);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Joins chunks into msg with CR and LF removed, and handles the text before each '|' as
        /// one message. Text after the last '|' waits for more chunks. For example, chunks "ab" and
        /// "c|d|e" yield the messages "abc" and "d", and "e" stays buffered. msg is local, so
        /// buffered text is lost when the loop ends.
        /// </summary>
        private void TreatMessages()
        {
            string msg = "";

            while (ConnectionStatus == ConnectionStatus.Connected)
            {
                if (msgQueue.Count > 0)
                {
                    string msgPart = null;
                    lock (msgQueue)
                    {
                        try
                        {
                            msgPart = msgQueue.Dequeue();
                        }
                        catch
                        {
                            // If the dequeue fails, this pass is skipped and the loop tries again.
                            continue;
                        }
                    }

                    if (msgPart != null)
                    {
                        msg += msgPart.Replace("\n", "").Replace("\r", "");

                        var separatorIndex = msg.IndexOf('|');

                        while (separatorIndex > -1)
                        {
                            string msgObj = msg;
                            try
                            {
                                msgObj = msg.Substring(0, separatorIndex);
                                msg = msg.Remove(0, separatorIndex + 1);
                                // Empty or whitespace-only pieces, such as the one between "||",
                                // are skipped.
                                if (!String.IsNullOrWhiteSpace(msgObj))
                                    TreatPilotServerMessage(msgObj);
                            }
                            catch (Exception e)
                            {
                                Dictionary<string, string> errProperties = new Dictionary<string, string> { { "msgObj", msgObj } };
                                ErrorLogger.TrackError(new Exception("Error parsing message", e), errProperties);
                                // The failing message was already removed from msg. The remaining
                                // text is split again only after the next chunk arrives.
                                break;
                            }

                            separatorIndex = msg.IndexOf('|');
                        }
                    }
                }
                else
                {
                    Task.Delay(5).Wait();
                }
            }
        }

        /// <summary>
        /// The first character is the message type and the rest is the payload, which may be
        /// empty (e.g. "7" clears the reference). An unknown type is ignored.
        /// </summary>
        private void TreatPilotServerMessage(string msg)
        {
            if (msg.Length < 1) return;
            // Casting the character to the enum uses its character code, so the MessageTypes
            // values are character codes.
            RabbitPilotServer.MessageTypes msgType = (RabbitPilotServer.MessageTypes)msg[0];
            string msgContent = msg.Substring(1);
            try
            {
                
                switch (msgType)
                {
                    case RabbitPilotServer.MessageTypes.ClockChronometer:
                        MsgClockChronometerUpdate(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.KmSpeed:
                        MsgOdoTripKmUpdate(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.TimeToIdeal:
                        MsgTimeToIdealUpdate(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.Tablas:
                        MsgTablasUpdate(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.SubStageText:
                        MsgSubStageTextUpdate(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.ActualReference:
                        MsgActualReferenceUpdate(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.KmRegressives:
                        MsgKmRegressives(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.KmSpeedDoubleTrip1:
                        MsgDoubleTrip1Update(msgContent);
                        break;
                    case RabbitPilotServer.MessageTypes.KmSpeedDoubleTrip2:
                        MsgDoubleTrip2Update(msgContent);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                // The exception goes back to TreatMessages, which logs it together with the
                // message text.
                throw e;
            }
        }

        /// <summary>
        /// The payload is "time;chrono", and each part is parsed with TimeSpan.Parse.
        /// LastPulseUpdate is refreshed first, so it changes even when the part count is wrong and
        /// the rest is ignored.
        /// </summary>
        private void MsgClockChronometerUpdate(string msgContent)
        {
            PilotOdometer.LastPulseUpdate = DateTime.Now;

            string[] values = msgContent.Split(';');
            if (values.Length == 2)
            {
                TimeSpan pilotTimeOfDay = TimeSpan.Parse(values[0]);
                TimeSpan chrono = TimeSpan.Parse(values[1]);
                DateTimeService.PilotTime = pilotTimeOfDay;
                if (StageNavigationService.Instance != null &&
                    StageNavigationService.Instance.RegularityData != null)
                    StageNavigationService.Instance.RegularityData.Chronometer = chrono;
            }
        }

        private void MsgOdoTripKmUpdate(string msgContent)
        {
            // Numbers are parsed as en-US, so a dot is the decimal separator whatever the device
            // culture is. The payload is "km;speed"; any other part count is ignored.
            string[] values = msgContent.Split(';');
            if (values.Length == 2)
            {
                var km = Convert.ToDecimal(values[0], _enUS);
                var speed = Convert.ToDecimal(values[1], _enUS);

                // The event gets the absolute km and the change since the last message. Example:
                // going from 10.20 to 10.25 gives km 10.25 and diff 0.05.
                var diff = km - PilotOdometer.Km;

                PilotOdometer.Km = km;
                PilotOdometer.Speed = speed;

                PilotOdometer.LastPulseUpdate = DateTime.Now;

                PilotOdometer.TriggerDataUpdated(km, diff);
            }
        }

        private void MsgTimeToIdealUpdate(string msgContent)
        {
            // The payload must be one decimal, with no ';'; otherwise it is ignored.
            string[] values = msgContent.Split(';');
            if (values.Length == 1)
            {
                var time = Convert.ToDecimal(msgContent, _enUS);

                if (StageNavigationService.Instance != null &&
                    StageNavigationService.Instance.RegularityData != null)
                    StageNavigationService.Instance.RegularityData.TimeToIdeal = time;
            }
        }

        private void MsgTablasUpdate(string msgContent)
        {
            // The text is stored verbatim when it contains no ';'.
            string[] values = msgContent.Split(';');
            if (values.Length == 1)
            {
                var tablaStatus = msgContent;
                if (StageNavigationService.Instance != null &&
                    StageNavigationService.Instance.RegularityData != null)
                    StageNavigationService.Instance.RegularityData.TablaTime = tablaStatus;
            }
        }

        private void MsgSubStageTextUpdate(string msgContent)
        {
            string[] values = msgContent.Split(';');
            if (values.Length == 1)
            {
                var subStageText = msgContent;
                if (StageNavigationService.Instance != null &&
                    StageNavigationService.Instance.RegularityData != null)
                {
                    StageNavigationService.Instance.RegularityData.SubStageText = subStageText;

                    try
                    {
                        decimal average = 0;

                        // Takes the first number in the text as the average. Commas become dots,
                        // the text is split at runs of characters that are neither digits nor
                        // dots, and blanks and lone dots are dropped. For example, "Avg 45,5 km/h"
                        // gives 45.5. Text with no number gives 0, and a parse error such as
                        // "1.2.3" leaves Average unchanged.
                        string[] textSplitted = Regex.Split(subStageText.Replace(",", "."), @"[^0-9\.]+")
                            .Where(c => c != "." && c.Trim() != "")
                            .ToArray();
                        if (textSplitted.Length > 0)
                            average = Convert.ToDecimal(textSplitted[0], this._enUS);
                        StageNavigationService.Instance.OdoTrip.Average = average;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// An empty payload clears the reference. Otherwise the number picks the stage reference
        /// with that Number, or null when none matches. With no stage or references loaded, a
        /// non-empty payload changes nothing. A non-numeric payload throws, and TreatMessages logs
        /// it.
        /// </summary>
        private void MsgActualReferenceUpdate(string msgContent)
        {
            string[] values = msgContent.Split(';');
            if (values.Length == 1)
            {
                var refNumberStr = msgContent;
                if (StageNavigationService.Instance != null &&
                    StageNavigationService.Instance.RegularityData != null)
                {
                    if (string.IsNullOrEmpty(refNumberStr))
                        StageNavigationService.Instance.RegularityData.ActualReference = null;
                    else if (StageNavigationService.Instance.StageNavigator != null &&
                        StageNavigationService.Instance.StageNavigator.Stage != null &&
                        StageNavigationService.Instance.StageNavigator.Stage.References != null)
                    {
                        int refNumberInt = Convert.ToInt32(refNumberStr);
                        Reference reference =
                            StageNavigationService.Instance.StageNavigator.Stage.References.SingleOrDefault(r => r.Number == refNumberInt);
                        StageNavigationService.Instance.RegularityData.ActualReference = reference;
                    }

                }
            }
        }

        private void MsgKmRegressives(string msgContent)
        {
            // The payload is "subStageKm;refKm". Parse errors are swallowed and both values stay
            // as they were.
            string[] values = msgContent.Split(';');
            if (values.Length == 2)
            {
                try
                {
                    var subStageKm = Convert.ToDecimal(values[0], _enUS);
                    var refKm = Convert.ToDecimal(values[1], _enUS);

                    if (StageNavigationService.Instance != null &&
                        StageNavigationService.Instance.RegularityData != null)
                    {
                        StageNavigationService.Instance.RegularityData.KmRegressiveSubStage = subStageKm;
                        StageNavigationService.Instance.RegularityData.KmRegressiveReference = refKm;
                    }
                }
                catch
                {
                }
            }
        }

        private void MsgDoubleTrip1Update(string msgContent)
        {
            string[] values = msgContent.Split(';');
            // The payload is "km;speed;average" for trip 1. Km goes through SetKm, while speed and
            // average are assigned directly.
            if (values.Length == 3)
            {
                var km = Convert.ToDecimal(values[0], _enUS);
                var speed = Convert.ToDecimal(values[1], _enUS);
                var avg = Convert.ToDecimal(values[2], _enUS);


                if (OdoTripsServices.Instance != null && 
                    OdoTripsServices.Instance.OdoTrip1 != null)
                {
                    OdoTripsServices.Instance.OdoTrip1.SetKm(km);
                    OdoTripsServices.Instance.OdoTrip1.Speed = speed;
                    OdoTripsServices.Instance.OdoTrip1.Average = avg;
                }
            }
        }

        private void MsgDoubleTrip2Update(string msgContent)
        {
            string[] values = msgContent.Split(';');
            // This is the same three-part payload as trip 1, applied to trip 2.
            if (values.Length == 3)
            {
                var km = Convert.ToDecimal(values[0], _enUS);
                var speed = Convert.ToDecimal(values[1], _enUS);
                var avg = Convert.ToDecimal(values[2], _enUS);
                
                if (OdoTripsServices.Instance != null && 
                    OdoTripsServices.Instance.OdoTrip2 != null)
                {
                    OdoTripsServices.Instance.OdoTrip2.SetKm(km);
                    OdoTripsServices.Instance.OdoTrip2.Speed = speed;
                    OdoTripsServices.Instance.OdoTrip2.Average = avg;
                }
            }
        }

        /// <summary>
        /// Releases only the UDP socket that ConnectUdp keeps across reconnects. BLE and classic
        /// Bluetooth links are not touched here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                udpClient?.Close();
                udpClient?.Dispose();
            }
            catch
            {

            }
        }
    }
}
