/*
 * Pushes live rally navigation data to external display units over two transports: UDP datagrams
 * on a fixed port, and a BLE notify characteristic obtained through DependencyService.
 * Property-change handlers on the stage odometer, the two trip odometers and the regularity data
 * turn each value into a short text message. Each message is stored under its message type,
 * overwriting whatever was waiting there. A background loop walks the types that fit the current
 * navigation page and transmits only those whose text differs from what was last sent, pausing
 * after each send. When a display appears, the last-sent record is wiped so the next pass resends
 * the full state.
 */
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.OdoTrips;
using Rabbit2.Services.StageNavigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rabbit2.Services
{
    public class RabbitPilotServer : IDisposable
    {
        #region "Properties"

        /// <summary>
        /// Set only by the first instance constructed. A later construction finds it set and skips
        /// all setup, so that object owns no servers, subscriptions or send loop.
        /// </summary>
        public static RabbitPilotServer Instance;
        private ICrossBleServer crossBleServer;
        private bool broadcasting;

        /// <summary>
        /// Each value is the ASCII character that starts its message on the wire. A message is that
        /// prefix, then fields separated by ';', then a closing '|', for example "112.346;58|" for
        /// KmSpeed.
        /// </summary>
        public enum MessageTypes
        {
            ClockChronometer = '0',
            KmSpeed = '1',
            KmRegressives = '2',
            Tablas = '4',
            TimeToIdeal = '5',
            SubStageText = '6',
            ActualReference = '7',
            KmSpeedDoubleTrip1 = '8',
            KmSpeedDoubleTrip2 = '9',
        }

        /// <summary>
        /// Service, characteristic and descriptor identifiers in the Bluetooth base UUID form. The
        /// descriptor's short value 0x2902 is the standard client characteristic configuration
        /// descriptor, through which a BLE client enables notifications.
        /// </summary>
        public const string RabbitBleServiceGuid = "0000fff0-0000-1000-8000-00805f9b34fb";
        public const string RabbitBleNotifyCharacteristicGuid = "0000fff1-0000-1000-8000-00805f9b34fb";
        public const string RabbitBleDescriptorClientConfigGuid = "00002902-0000-1000-8000-00805f9b34fb";

        public const int RabbitPilotUdpPort = 7532;
        UdpClient udpServer;
        /// <summary>
        /// Display endpoints learned from incoming datagrams, one per IP address. Both the receive
        /// callback and the sender lock the list itself before touching it.
        /// </summary>
        List<IPEndPoint> updClients;

        /// <summary>
        /// Newest formatted text per message type, overwritten by the handlers. A value that is
        /// replaced before the loop reaches it is never sent, so only the latest state goes out.
        /// </summary>
        IDictionary<MessageTypes, string> messageText2Send;
        /// <summary>
        /// Text last transmitted per type; a message is sent only when it differs from this.
        /// Replacing the dictionary with all-empty strings makes every non-empty message go out
        /// again.
        /// </summary>
        IDictionary<MessageTypes, string> lastSentMessageText;
        /// <summary>
        /// Pause in milliseconds after each actual send: 40 in fast mode and 150 otherwise, read
        /// once at construction.
        /// </summary>
        int timeBetweenMessages;
        CultureInfo _enUS = new CultureInfo("en-US");
        protected Queue<string> msgQueue = new Queue<string>();

        /// <summary>
        /// Both read AppSettings on every call, so switching the navigation page changes which
        /// messages the loop sends from its next pass.
        /// </summary>
        private bool UsingDoubleTrip { get { return AppSettings.NavigationPage == "NavigationTrip"; } }
        private bool UsingTablas { get { return AppSettings.NavigationPage == "NavigationTablas"; } }

        #endregion

        public RabbitPilotServer()
        {
            if (Instance == null)
            {
                Instance = this;

                timeBetweenMessages = AppSettings.FastRabbitPilot ? 40 : 150;

                // Initiate Messages container
                messageText2Send = new Dictionary<MessageTypes, string>
                {
                    { MessageTypes.ClockChronometer, "" },
                    { MessageTypes.KmSpeed, "" },
                    { MessageTypes.TimeToIdeal, "" },
                    { MessageTypes.Tablas, "" },
                    { MessageTypes.SubStageText, "" },
                    { MessageTypes.ActualReference, "" },
                    { MessageTypes.KmRegressives, "" },
                    { MessageTypes.KmSpeedDoubleTrip1, "" },
                    { MessageTypes.KmSpeedDoubleTrip2, "" }
                };

                lastSentMessageText = new Dictionary<MessageTypes, string>
                {
                    { MessageTypes.ClockChronometer, "" },
                    { MessageTypes.KmSpeed, "" },
                    { MessageTypes.TimeToIdeal, "" },
                    { MessageTypes.Tablas, "" },
                    { MessageTypes.SubStageText, "" },
                    { MessageTypes.ActualReference, "" },
                    { MessageTypes.KmRegressives, "" },
                    { MessageTypes.KmSpeedDoubleTrip1, "" },
                    { MessageTypes.KmSpeedDoubleTrip2, "" }
                };

                //Start BLE server
                try
                {
                    // Creating and starting the BLE server is posted to the UI thread, so
                    // crossBleServer can still be null when the loop starts; SendMessage checks
                    // for that. Errors here are only logged and do not stop the rest of the setup.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            crossBleServer = DependencyService.Get<ICrossBleServer>();
                            crossBleServer.NewClientConnected += NewClientConnected;
                            crossBleServer.Start();
                        }
                        catch (Exception e)
                        {
                            ErrorLogger.TrackError(e);
                        }
                    });

                    // Watch Odometers
                    OdoTripsServices.Instance.OdoTrip1.PropertyChanged += DoubleTrip1_OnPropertyChanged;
                    OdoTripsServices.Instance.OdoTrip2.PropertyChanged += DoubleTrip2_OnPropertyChanged;

                    // Watch Stage Navigation
                    StageNavigationService.Instance.OdoTrip.PropertyChanged += OdoTrip_OnPropertyChanged;
                    StageNavigationService.Instance.RegularityData.PropertyChanged += RegularityData_OnPropertyChanged;

                    var odoTrip = StageNavigationService.Instance.OdoTrip;
                    var regData = StageNavigationService.Instance.RegularityData;

                    // Seeds the stored messages with the current odometer, sub-stage and
                    // reference, so displays get values before the first property change fires.
                    UpdateOdometerAndSpeed(odoTrip, regData);
                    UpdateSubStage(regData);
                    UpdateActualReference(regData);

                    // Start sending messages
                    broadcasting = true;
                    // broadcasting must be true before the loop starts, because the loop exits as
                    // soon as it reads false.
                    SendMessagesLoop();
                }
                catch (Exception)
                {
                }

                //Start UDP Server (RP3)
                try
                {
                    // Kept in its own try, so a failure in the BLE or subscription setup above
                    // does not keep the UDP server from starting.
                    StartUdpServer();
                }
                catch (Exception)
                {
                }

            }
        }

        #region "Servers"

        /// <summary>
        /// Opens a UDP socket on RabbitPilotUdpPort and waits for datagrams from displays.
        /// </summary>
        void StartUdpServer()
        {
            var ip = AppSettings.GetDeviceIps().FirstOrDefault();

            udpServer = new UdpClient(RabbitPilotUdpPort);
            updClients = new List<IPEndPoint>();

            // Only one receive is outstanding at a time; each completion re-arms it in
            // UpdDataReceived.
            udpServer.BeginReceive(new AsyncCallback(UpdDataReceived), null);
        }

        void UpdDataReceived(IAsyncResult ar)
        {
            try
            {
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, RabbitPilotUdpPort);
                // The datagram's contents are ignored; it only announces the sender's address.
                var bytes = udpServer.EndReceive(ar, ref remoteIpEndPoint);

                // Clients are keyed by address only, so one device sending from several ports is
                // stored once. The send loop reads the list under the same lock.
                lock (updClients)
                {
                    if (!updClients.Any(x => x.Address.Equals(remoteIpEndPoint.Address)))
                    {
                        // The stored port is overwritten with RabbitPilotUdpPort, so replies go to
                        // that port whatever source port the display used.
                        remoteIpEndPoint.Port = RabbitPilotUdpPort;
                        updClients.Add(remoteIpEndPoint);
                    }
                }

                // Every datagram, from a new address or not, schedules a full resend of the
                // current state.
                NewClientConnected(null, null);
                // Re-arms the receive for the next datagram.
                udpServer.BeginReceive(new AsyncCallback(UpdDataReceived), null);
           }
            catch
            {
                // A failed receive is re-armed too while the server runs; once stopped, the closed
                // socket ends it.
                try
                {
                    if (broadcasting)
                        udpServer.BeginReceive(new AsyncCallback(UpdDataReceived), null);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shared by BLE connections and UDP datagrams. After two seconds on a worker thread it
        /// swaps in a fresh all-empty last-sent dictionary, so on the loop's next pass each
        /// non-empty message counts as changed and is sent again. The delay runs on the task, so
        /// the caller is not held up.
        /// </summary>
        void NewClientConnected(object sender, EventArgs e)
        {
            Task.Run( () =>
            {
                Task.Delay(2000).Wait();

                lastSentMessageText = new Dictionary<MessageTypes, string>
                {
                    { MessageTypes.ClockChronometer, "" },
                    { MessageTypes.KmSpeed, "" },
                    { MessageTypes.TimeToIdeal, "" },
                    { MessageTypes.Tablas, "" },
                    { MessageTypes.SubStageText, "" },
                    { MessageTypes.ActualReference, "" },
                    { MessageTypes.KmRegressives, "" },
                    { MessageTypes.KmSpeedDoubleTrip1, "" },
                    { MessageTypes.KmSpeedDoubleTrip2, "" }
                };
            });
        }
        #endregion

        #region "Prepare Messages"

        private void OdoTrip_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var odoTrip = StageNavigationService.Instance.OdoTrip;
            var regData = StageNavigationService.Instance.RegularityData;

            // Only Km and Speed changes produce a KmSpeed message; other odometer properties are
            // ignored here.
            if (e.PropertyName == nameof(odoTrip.Km) || e.PropertyName == nameof(odoTrip.Speed))
            {
                UpdateOdometerAndSpeed(odoTrip, regData);
            }
        }

        private void RegularityData_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var regData = StageNavigationService.Instance.RegularityData;

            if (e.PropertyName == nameof(regData.Chronometer))
            {
                // TimeSpan formatting drops the sign, hence the explicit "-" for a negative
                // chronometer.
                var data = $"{(char)MessageTypes.ClockChronometer}{DateTimeService.Now.ToString("HH:mm:ss", _enUS)};{(regData.Chronometer < TimeSpan.Zero ? "-" : "")}{regData.Chronometer.ToString(@"hh\:mm\:ss", _enUS)}|";
                PrepareMessageToSend(MessageTypes.ClockChronometer, data);

            }
            else if (e.PropertyName == nameof(regData.TimeToIdeal))
            {
                // Within two seconds of the ideal, either way, an extra decimal is shown. For
                // example, 1.234 gives "1.23" and the message "51.23|", while 3.456 gives "3.5"
                // and "53.5|".
                var timeToIdealText = regData.TimeToIdeal.ToString("f1", _enUS);
                if (Math.Abs(regData.TimeToIdeal) < 2)
                    timeToIdealText = regData.TimeToIdeal.ToString("f2", _enUS);

                var data = $"{(char)MessageTypes.TimeToIdeal}{timeToIdealText}|";
                PrepareMessageToSend(MessageTypes.TimeToIdeal, data);
            }
            else if (e.PropertyName == nameof(regData.SubStageText))
            {
                UpdateSubStage(regData);
            }
            else if (e.PropertyName == nameof(regData.ActualReference))
            {
                UpdateActualReference(regData);
            }
            else if (e.PropertyName == nameof(regData.KmRegressiveSubStage) || e.PropertyName == nameof(regData.KmRegressiveReference))
            {
                UpdateRegressives(regData);
            }
            else if (e.PropertyName == nameof(regData.TablaTime))
            {
                UpdateTablaTime(regData);
            }
        }

        private void UpdateOdometerAndSpeed(OdoTrip odo, RegularityData reg)
        {
            // Km uses two decimals when AppSettings.Work10m is on and three otherwise, and speed
            // is rounded to a whole number. Km 12.3456 at 57.6 gives "112.346;58|", or
            // "112.35;58|" with Work10m.
            var data = $"{(char)MessageTypes.KmSpeed}{odo.Km.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS)};{odo.Speed.ToString("f0")}|";
            PrepareMessageToSend(MessageTypes.KmSpeed, data);
        }

        /// <summary>
        /// When either the next or the actual reference is flagged RefXXX, nothing is stored, so
        /// displays keep the last reference number they were sent. Otherwise the message carries
        /// the reference number, or only the prefix and '|' when there is no actual reference.
        /// </summary>
        private void UpdateActualReference(RegularityData reg)
        {
            // hide ref if it is xxx ref
            if (reg != null && reg.NextReference != null && reg.NextReference.RefXXX)
                return;

            if (reg != null && reg.ActualReference != null && reg.ActualReference.RefXXX)
                return;

            var data = $"{(char)MessageTypes.ActualReference}{(reg.ActualReference != null ? reg.ActualReference.Number.ToString() : "")}|";
            PrepareMessageToSend(MessageTypes.ActualReference, data);
        }

        private void UpdateSubStage(RegularityData reg)
        {
            // The message is built before the task starts, so both sends carry the same text even
            // if the sub-stage changes during the two-second wait. Running on a worker task keeps
            // the property-change handler from blocking.
            var msg = $"{(char)MessageTypes.SubStageText}{reg.SubStageText}|";
            Task.Run(() =>
            {
                PrepareMessageToSend(MessageTypes.SubStageText, msg);
                
                Task.Delay(2000).Wait(); //Making sure the message have been loaded in the rabbit pilot before sending again

                lastSentMessageText[MessageTypes.SubStageText] = ""; //Making sure next message are always send again
                PrepareMessageToSend(MessageTypes.SubStageText, msg);
            });
        }

        /// <summary>
        /// Flagged RefXXX references are masked as "0;0" rather than skipped, so the display's
        /// regressive distances are zeroed. Otherwise the sub-stage value comes first and the
        /// reference value second: sub-stage 1.25 and reference 0.4 give "21.250;0.400|" with three
        /// decimals.
        /// </summary>
        private void UpdateRegressives(RegularityData regData)
        {
            string reference, subStage;

            // hide ref if it is xxx ref
            if (regData != null && regData.NextReference != null && regData.NextReference.RefXXX)
            {
                reference = "0"; subStage = "0";
            }
            else if (regData != null && regData.ActualReference != null && regData.ActualReference.RefXXX)
            {
                reference = "0"; subStage = "0";
            }
            else
            {
                reference = regData.KmRegressiveReference.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
                subStage = regData.KmRegressiveSubStage.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
            }

            var data = $"{(char)MessageTypes.KmRegressives}{subStage};{reference}|";
            PrepareMessageToSend(MessageTypes.KmRegressives, data);
        }

        private void UpdateTablaTime(RegularityData reg)
        {
            // TablaTime goes into the message through its own ToString, with no format or culture
            // applied here.
            var data = $"{(char)MessageTypes.Tablas}{reg.TablaTime}|";
            PrepareMessageToSend(MessageTypes.Tablas, data);
        }

        private void DoubleTrip1_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var odo = OdoTripsServices.Instance.OdoTrip1;
            DoubleTripAux_OnPropertyChanged(odo, MessageTypes.KmSpeedDoubleTrip1, e);
        }

        private void DoubleTrip2_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var odo = OdoTripsServices.Instance.OdoTrip2;
            DoubleTripAux_OnPropertyChanged(odo, MessageTypes.KmSpeedDoubleTrip2, e);
        }

        /// <summary>
        /// Shared by both trip handlers; the message type tells the two trips apart on the display.
        /// A change to Km, Speed or Average resends all three fields, e.g. Km 12.345, Speed 60.2
        /// and Average 54.8 give "812.345;60;55|" for trip 1.
        /// </summary>
        private void DoubleTripAux_OnPropertyChanged(OdoTrip odo, MessageTypes messageType, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(odo.Km) || e.PropertyName == nameof(odo.Speed) || e.PropertyName == nameof(odo.Average))
            {
                var data = $"{(char)messageType}{odo.Km.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS)};{odo.Speed.ToString("f0")};{odo.Average.ToString("f0")}|";
                PrepareMessageToSend(messageType, data);
            }
        }
        #endregion

        #region "Send Messages"

        /// <summary>
        /// Only stores the text. Transmission happens later on the loop's thread, which compares
        /// the text with lastSentMessageText.
        /// </summary>
        private void PrepareMessageToSend(MessageTypes msgType, string msg)
        {
            messageText2Send[msgType] = msg;
        }

        /// <summary>
        /// Runs on a single background task until Stop clears broadcasting. Each pass visits the
        /// current mode's types in a fixed order and ends with the clock; an idle pass costs about
        /// 10 ms per type. Types outside the current mode keep their stored text and go out once
        /// their mode is active again, if it differs from what was last sent.
        /// </summary>
        private void SendMessagesLoop()
        {
            Task.Run(() =>
            {
                while (broadcasting)
                {
                    try
                    {
                        //Odometer
                        if (!UsingDoubleTrip)
                        {
                            CheckSendWait(MessageTypes.KmSpeed);

                            if (UsingTablas)
                                CheckSendWait(MessageTypes.Tablas);
                            else
                                CheckSendWait(MessageTypes.TimeToIdeal);

                            CheckSendWait(MessageTypes.SubStageText);
                            CheckSendWait(MessageTypes.ActualReference);
                            CheckSendWait(MessageTypes.KmRegressives);
                        }
                        else //Double Trip
                        {
                            CheckSendWait(MessageTypes.KmSpeedDoubleTrip1);
                            CheckSendWait(MessageTypes.KmSpeedDoubleTrip2);
                        }

                        CheckSendWait(MessageTypes.ClockChronometer);
                    }
                    catch (Exception)
                    {

                    }
                }
            });
        }

        /// <summary>
        /// Sends the stored text only when it differs from the last sent text, records it, then
        /// waits timeBetweenMessages so the displays are not flooded. Unchanged text costs only a
        /// 10 ms wait. Exceptions are swallowed so one failing type does not end the loop.
        /// </summary>
        private void CheckSendWait(MessageTypes msgType)
        {
            try
            {
                var msg = messageText2Send[msgType];
                if (broadcasting && msg != lastSentMessageText[msgType])
                {
                    SendMessage(msg);
                    lastSentMessageText[msgType] = msg;
                    Task.Delay(timeBetweenMessages).Wait();
                }
                else
                    Task.Delay(10).Wait(); //Small gap between messages, it's not needed so small, but faster check for new messages if anything is on buffer waiting
            }
            catch (Exception)
            {
            }
        }

        private void SendMessage(string msg)
        {
            // Empty text, which every type holds until its first update, is never sent. The same
            // text goes to every UDP display and then to BLE.
            if ((!string.IsNullOrEmpty(msg)) && broadcasting)
            {
                //UDP - RP3
                try
                {
                    if (udpServer != null && updClients.Count > 0)
                    {
                        // A copy taken under the lock, so a display registering meanwhile does not
                        // break the loop.
                        IPEndPoint[] clients;
                        lock (updClients)
                            clients = updClients.ToArray();
                        foreach (var ip in clients)
                        {
                            // Each endpoint has its own try, so a failed send to one display still
                            // lets the others receive the message.
                            try
                            {
                                var data = Encoding.UTF8.GetBytes(msg);
                                udpServer.Send(data, data.Length, ip);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                //BLE - RP2
                try
                {
                    // BLE gets the plain string; turning it into characteristic data is left to
                    // the platform server.
                    if (crossBleServer != null)
                        crossBleServer.Notify(msg);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region "Finalizers"

        /// <summary>
        /// Clearing broadcasting ends the send loop after its current pass. Closing the UDP socket
        /// makes the pending receive complete with an error, and because broadcasting is already
        /// false, the callback does not re-arm it.
        /// </summary>
        public void Stop()
        {
            broadcasting = false;

            if (crossBleServer != null)
                crossBleServer.Stop();

            if (udpServer != null)
                udpServer.Close();
        }

        /// <summary>
        /// Disposing only stops the servers; the property-change subscriptions stay attached and
        /// Instance still refers to this object.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
        #endregion
    }
}
