/*
 * Connects a two-sensor odometer to a RabbitBox and picks the link from the box number: classic
 * Bluetooth, Bluetooth LE, TCP or UDP. Each link ends by handing its data source to a Connect
 * overload: a stream for Bluetooth and TCP, the UDP client for UDP, or null for BLE, whose
 * notifications are fed in through EnqueueMsgPart. ConnectionStatus is set to Connecting before an
 * attempt and back to NotConnected when it fails. Whenever either sensor's R value changes, it is
 * saved to app settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Xamarin.Forms;

namespace Rabbit2.Services.Odometers {
    /// <summary>
    /// Holds handles for all three link types, so Disconnect can shut down whichever ones are open.
    /// </summary>
    public class RabbitBoxOdometer : OdometerPulseBase {
        ICrossBluetoothV2 bt2;
        readonly IAdapter adapter;
        readonly IBluetoothLE ble;
        IDevice device;
        ICharacteristic serialPort;

        /// <summary>
        /// Used as the remote TCP port, the remote UDP port and the local UDP port.
        /// </summary>
        public const int RabbitBoxTcpPort = 11912;
        System.Net.Sockets.TcpClient tcpClient;
        MyUdpClient udpClient;

        /// <summary>
        /// The odometers' R handlers are attached here once per instance, so R values are saved
        /// even before a box is connected.
        /// </summary>
        public RabbitBoxOdometer(Odometer s1Odometer, Odometer s2Odometer, decimal RS1, decimal RS2) : base(s1Odometer, s2Odometer, RS1, RS2) {
            ble = CrossBluetoothLE.Current;
            adapter = CrossBluetoothLE.Current.Adapter;
            tcpClient = new System.Net.Sockets.TcpClient();
            s1Odometer.OnRUpdated += S1Odometer_OnRUpdated;
            s2Odometer.OnRUpdated += S2Odometer_OnRUpdated;
        }

        /// <summary>
        /// Stores sensor 1's R under the RabbitBox setting so it can be restored for later
        /// sessions.
        /// </summary>
        protected virtual void S1Odometer_OnRUpdated(object sender, EventArgs e) {
            AppSettings.RRabbitBoxS1 = S1Odometer.R;
        }

        protected virtual void S2Odometer_OnRUpdated(object sender, EventArgs e) {
            AppSettings.RRabbitBoxS2 = S2Odometer.R;
        }

        public override void Connect(string rabbitBoxNumber) {
            base.Connect(rabbitBoxNumber);
            ConnectionStatus = ConnectionStatus.Connecting;
            UpdateConnectionStatus();
            try {
                int n = Convert.ToInt32(rabbitBoxNumber);
                if (n == 1051) {
                    ConnectBoxUdp("10.10.10.1");
                    TryUpdateWifiBoxNumber();

                } else if (n < 200) { // below 200: classic Bluetooth
                    // Pads one-digit numbers, so "7" gives the device name "RabbitBox07".
                    if (n < 10) rabbitBoxNumber = "0" + rabbitBoxNumber;
                    ConnectBox1Bt("RabbitBox" + rabbitBoxNumber);

                } else if (n < 1000) { // 200-999: Bluetooth LE
                    ConnectBox2Ble("RabbitBox" + rabbitBoxNumber);

                } else if (n < 1100) { // 1000-1099: WiFi hotspot (TCP)
                    ConnectBoxTcp("192.168.4.1");
                    TryUpdateWifiBoxNumber();

                } else if (n < 1200) { // 1100-1199: WiFi router mode (UDP)
                    ConnectBoxUdp("10.10.10.1");
                    TryUpdateWifiBoxNumber();

                } else { // above 1199: WiFi (UDP)
                    ConnectBoxUdp("192.168.4.1");
                    TryUpdateWifiBoxNumber();
                }
            } catch (Exception ex) {
                ConnectionStatus = ConnectionStatus.NotConnected;
                UpdateConnectionStatus();
                throw ex;
            }
        }

        /// <summary>
        /// Takes the box number from the current WiFi SSID, case-insensitively. For example
        /// "RabbitBox1234" is stored as "1234", and "RABBITBOX0042" is stored as "42" because
        /// Convert drops the leading zeros. A missing SSID, other prefix or non-numeric suffix
        /// leaves the setting unchanged.
        /// </summary>
        static void TryUpdateWifiBoxNumber() {
            try {
                var wifiSsid = CrossSystemIO.Instance.GetWifiSSID();
                if (wifiSsid != null && wifiSsid.ToUpper().StartsWith("RABBITBOX")) {
                    AppSettings.RabbitBoxNumber = Convert.ToInt32(wifiSsid.ToUpper().Substring("RABBITBOX".Length)).ToString();
                }
            } catch { }
        }

        void ConnectBox1Bt(string deviceName) {
            try {
                bt2 = DependencyService.Get<ICrossBluetoothV2>();
                bt2.Connect(deviceName);
                Connect(bt2.GetInputStream());
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Blocks the caller throughout: the scan, connect, service discovery and two one-second
        /// waits.
        /// </summary>
        void ConnectBox2Ble(string deviceName) {
            if (ble.State != BluetoothState.On) throw new Exception("Bluetooth not active!");
            device = null;
            // The handler is removed once the scan ends, so repeated connects leave none behind.
            EventHandler<DeviceEventArgs> discovered = (s, a) => {
                if (a.Device.Name == deviceName) {
                    device = a.Device;
                    // Stopping the scan here lets the blocking StartScanningForDevicesAsync call
                    // below return early. If nothing matches, the call returns only when the scan
                    // ends by itself.
                    adapter.StopScanningForDevicesAsync().Wait();
                }
            };
            adapter.DeviceDiscovered += discovered;
            adapter.ScanMode = ScanMode.LowLatency;
            adapter.StartScanningForDevicesAsync().Wait();
            adapter.DeviceDiscovered -= discovered;
            if (device == null) throw new Exception("Device " + deviceName + " not found!");
            try {
                // The device connection interval is raised to High after connecting. Any failure
                // in these two steps is reported only as "Can't connect".
                ConnectParameters connectParams = new ConnectParameters(false, true);
                adapter.ConnectToDeviceAsync(device, connectParams).Wait();
                device.UpdateConnectionInterval(Plugin.BLE.Abstractions.ConnectionInterval.High);
            } catch { throw new Exception("Can't connect to " + deviceName + "!"); }
            // Each handler is removed before it is added, so repeated connects leave exactly one
            // subscription.
            adapter.DeviceConnectionLost -= Adapter_DeviceLost;
            adapter.DeviceConnectionLost += Adapter_DeviceLost;
            adapter.DeviceDisconnected -= Adapter_DeviceLost;
            adapter.DeviceDisconnected += Adapter_DeviceLost;
            serialPort = null;
            // Compared against characters 4-7 of the characteristic's GUID string, which is the
            // 16-bit short UUID in the Bluetooth base form. For example
            // "0000ffe1-0000-1000-8000-00805f9b34fb" gives "ffe1".
            string[] possibleRxPorts = new string[] { "dfb1", "ffe1", "fff1" };
            var services = device.GetServicesAsync().Result;
            foreach (var service in services) {
                var characteristics = service.GetCharacteristicsAsync().Result;
                if (characteristics != null) {
                    foreach (var characteristic in characteristics) {
                        string cId = null;
                        string cUuid = null;
                        try { cId = characteristic.Id.ToString().Substring(4, 4); } catch { }
                        try { cUuid = characteristic.Uuid.ToString().Substring(4, 4); } catch { }
                        // The first matching characteristic wins. The break leaves only the inner
                        // loop; the outer loop stops at the break further down.
                        if ((cId != null && possibleRxPorts.Contains(cId)) || (cUuid != null && possibleRxPorts.Contains(cUuid))) {
                            serialPort = characteristic;
                            break;
                        }
                    }
                    if (serialPort != null) {
                        // Each notification's string value is queued as a message part, so one
                        // message may arrive across several notifications.
                        serialPort.ValueUpdated += delegate (object o, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args) {
                            string msg = args.Characteristic.StringValue;
                            EnqueueMsgPart(msg);
                        };
                        Task.Delay(1000).Wait();
                        serialPort.StartUpdatesAsync().Wait();
                        Task.Delay(1000).Wait();
                        break;
                    }
                }
            }
            if (serialPort == null) throw new Exception("Can't find serial port on " + deviceName + "!");
            try {
                // A null stream is passed because BLE data arrives through the ValueUpdated
                // handler rather than a stream.
                base.Connect((Stream)null);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Compares device Ids, so events from other BLE devices are ignored.
        /// </summary>
        void Adapter_DeviceLost(object s, DeviceEventArgs e) {
            if (e != null && e.Device != null && device != null && e.Device.Id == device.Id)
                base.Disconnect();
        }

        /// <summary>
        /// The timeout, the "TCP timeout" error and any other failure are all rethrown by the outer
        /// catch as "Can't connect (TCP)!". The inner message is lost.
        /// </summary>
        public void ConnectBoxTcp(string serverIp, int timeoutSeconds = 10) {
            UpdateConnectionStatus(ConnectionStatus.Connecting);
            try {
                // A fresh client is made on every attempt, because a closed TcpClient cannot be
                // reconnected.
                tcpClient = new System.Net.Sockets.TcpClient();
                // ConnectAsync is not awaited; the loop below polls Connected until it turns true,
                // the attempt fails (a refused connection) or the timeout passes.
                var connecting = tcpClient.ConnectAsync(IPAddress.Parse(serverIp), RabbitBoxTcpPort);
                var start = DateTime.Now;
                while (!tcpClient.Connected) {
                    if (connecting.IsFaulted || start.AddSeconds(timeoutSeconds) < DateTime.Now) {
                        tcpClient.Close();
                        UpdateConnectionStatus(ConnectionStatus.NotConnected);
                        throw new ApplicationException("Can't connect (TCP timeout)!");
                    }
                    // Busy-waits, yielding the thread, so the calling thread stays occupied for up
                    // to timeoutSeconds.
                    Thread.Yield();
                }
                if (tcpClient.Connected) {
                    Connect(tcpClient.GetStream());
                } else {
                    UpdateConnectionStatus(ConnectionStatus.NotConnected);
                    throw new ApplicationException("Can't connect (Stream)!");
                }
            } catch (Exception) {
                UpdateConnectionStatus(ConnectionStatus.NotConnected);
                throw new ApplicationException("Can't connect (TCP)!");
            }
        }

        /// <summary>
        /// Tries TCP first with a one-second timeout and ignores its failure. If that attempt
        /// leaves the status Connected, the probe loop stops at its first check.
        /// </summary>
        public void ConnectBoxUdp(string serverIp) {
            UpdateConnectionStatus(ConnectionStatus.Connecting);
            if (udpClient == null) {
                // One UDP client is kept across calls and is bound to the local port only once.
                udpClient = new MyUdpClient(RabbitBoxTcpPort);
            }
            try {
                ConnectBoxTcp(serverIp, timeoutSeconds: 1);
            } catch { }
            try {
                // Taken off first, so a retry after an attempt with no reply subscribes it once.
                udpClient.DataReceived -= UdpDataReceivedCheckConnection;
                udpClient.DataReceived += UdpDataReceivedCheckConnection;
                udpClient.Start();
                Thread.Sleep(300);

                // Sends up to five one-byte probes, one second apart, to the box's port. The loop
                // stops as soon as the DataReceived handler has set the status to Connected, so an
                // unanswered attempt takes about five seconds.
                for (int i = 0; i < 5; i++) {
                    if (ConnectionStatus == ConnectionStatus.Connected) break;
                    var destEndPoint = new IPEndPoint(IPAddress.Parse(serverIp), RabbitBoxTcpPort);
                    udpClient.Send(destEndPoint, new byte[]{ 0x01 });
                    Task.Delay(1000).Wait();
                }

                if (ConnectionStatus != ConnectionStatus.Connected) {
                    UpdateConnectionStatus(ConnectionStatus.NotConnected);
                    throw new Exception("No messages from RabbitBox!");
                }
            } catch (Exception ex) {
                UpdateConnectionStatus(ConnectionStatus.NotConnected);
                // Both a missing reply and a socket error are wrapped in "Can't connect!", logged,
                // and rethrown to Connect.
                ApplicationException ex2 = new ApplicationException("Can't connect!", ex);
                ErrorLogger.TrackError(ex2);
                throw ex2;
            }
        }

        /// <summary>
        /// The first datagram, whatever it contains, marks the link Connected. The handler then
        /// unsubscribes itself so it runs once, and passes the UDP client on as the data source.
        /// </summary>
        private void UdpDataReceivedCheckConnection(object sender, string e) {
            try {
                if (udpClient != null) {
                    ConnectionStatus = ConnectionStatus.Connected;
                    udpClient.DataReceived -= UdpDataReceivedCheckConnection;
                    Connect(udpClient);
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Each transport is closed in its own try, so a failure in one does not skip the others.
        /// The BLE disconnect is started but not awaited.
        /// </summary>
        public override void Disconnect() {
            try {
                if (adapter != null && device != null) {
                    _ = adapter.DisconnectDeviceAsync(device);
                }
            } catch { }
            try {
                if (tcpClient != null && tcpClient.Connected) tcpClient.Close();
            } catch { }
            try {
                udpClient?.Stop();
            } catch { }
            try {
                base.Disconnect();
            } catch { }
        }
    }
}
