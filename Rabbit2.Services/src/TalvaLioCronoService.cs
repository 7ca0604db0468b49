/*
 * Turns GPS positions into comma-separated text records and uploads them to the TalvaLio Crono web
 * service. The constructor registers the instance, creates the shared CronoDb and AppStatus if
 * missing, and subscribes to GPS position events if GpsService exists. It then runs timer60s once
 * and repeats it every minute. While registered, each position in a new clock second becomes a
 * record that a worker task adds to the DataQueue. timer60s starts CheckInternetAndSendData, which
 * pings, sends once, and keeps sending while more than five items remain. The send status texts
 * feed the odometer line written by SetOdometerStatus.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using Crono.Db;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Xamarin.Forms;
namespace Rabbit2.Services
{
    /// <summary>
    /// Queues one GPS sample per second while registered and sends the queue to the TalvaLio Crono
    /// web service from a one-minute timer.
    /// </summary>
    public class TalvaLioCronoService
    {
        /// <summary>
        /// A fixed culture keeps '.' as the decimal separator, so 38.7223 always becomes
        /// "38.722300" whatever the device locale.
        /// </summary>
        private static readonly CultureInfo enUS = new CultureInfo("en-US");
        /// <summary>
        /// Each construction overwrites this reference.
        /// </summary>
        public static TalvaLioCronoService Instance;
        /// <summary>
        /// Three status characters (odometer, GPS, TalvaLio) are appended to each record; slot 2
        /// holds the send state: P after a ping succeeds, K after a send, Q while draining the
        /// backlog, W while waiting for internet.
        /// </summary>
        public static char[] AppStatus;
        /// <summary>
        /// Created once in the local application data folder and shared by all instances.
        /// </summary>
        public static CronoDb CronoDb;

        public TalvaLioCrono.Battery Battery;
        /// <summary>
        /// The result of the most recent ping.
        /// </summary>
        public bool InternetOk;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first position is always recorded.
        /// </summary>
        private DateTime lastPositionRecorded;
        private TalvaLioCrono.DataQueue dataQueue;

        private string sendStatusTextValue;
        private Color sendStatusTextColorValue;
        private string sendStatusDescriptionTextValue;

        /// <summary>
        /// The setter assigns only when the value changes, and nothing else runs.
        /// </summary>
        public string sendStatusText
        {
            get { return sendStatusTextValue; }
            set
            {
                if (sendStatusTextValue != value)
                {
                    sendStatusTextValue = value;
                }
            }
        }

        public Color sendStatusTextColor
        {
            get { return sendStatusTextColorValue; }
            set
            {
                if (sendStatusTextColorValue != value)
                {
                    sendStatusTextColorValue = value;
                }
            }
        }

        public string sendStatusDescriptionText
        {
            get { return sendStatusDescriptionTextValue; }
            set
            {
                if (sendStatusDescriptionTextValue != value)
                {
                    sendStatusDescriptionTextValue = value;
                }
            }
        }

        /// <summary>
        /// Reads the count cached by the queue, which is refreshed before each send round and after
        /// each registered timer tick.
        /// </summary>
        public int QueueSize {
            get
            {
                return this.dataQueue.QueueSize;
            }
        }

        public TalvaLioCronoService()
        {
            TalvaLioCronoService.Instance = this;
            if (CronoDb == null)
                CronoDb = new CronoDb(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            if (AppStatus == null)
                AppStatus = new char[] { 'K', 'K', 'W' };

            this.Battery = new TalvaLioCrono.Battery();
            this.dataQueue = new TalvaLioCrono.DataQueue();

            // The subscription is made only here, so if GPS did not exist at construction,
            // positions are never recorded.
            if (GpsService.Instance != null)
                GpsService.Instance.PositonChanged += GpsService_PositonChanged;

            // The first tick runs immediately, so status and sending start without waiting a
            // minute.
            this.timer60s();
            Timer.StartTimer(TimeSpan.FromMinutes(1), timer60s);
        }

        private void GpsService_PositonChanged(object sender, GpsPositon e)
        {
            DateTime gpsTime = new DateTime();
            string data2Send;
            try
            {
                gpsTime = e.UtcDateTime.ToLocalTime();
                // Throttles to one record per distinct clock second.
                if (AppSettings.TalvaLioIsRegistered && this.lastPositionRecorded.Ticks / TimeSpan.TicksPerSecond != gpsTime.Ticks / TimeSpan.TicksPerSecond)
                {
                    this.SetOdometerStatus(gpsTime, e.Accuracy);
                    // The accuracy, truncated to int, fills the satellites field. AppStatus is
                    // read at this moment.
                    data2Send = CreateDataToSend(e.Latitude, e.Longitude, e.Speed, gpsTime, (int)e.Accuracy, this.Battery.Percent, e.Bearing, AppStatus);
                    this.lastPositionRecorded = gpsTime;
                    // The record and time are captured as locals, so the queue add can run off the
                    // GPS event thread.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        if (dataQueue != null) dataQueue.Add(data2Send, gpsTime);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(new Exception("TalvaLioCronoService_GpsService_PositonChanged ERROR!", ex));
            }
        }

        /// <summary>
        /// Builds eight comma-separated fields plus three status characters with no separator. For
        /// example, time 14:05:09.37, speed 12.34, accuracy 7, battery 85, NaN bearing and status
        /// KKW end in "14050937,12.3,7,85,,KKW".
        /// </summary>
        private static string CreateDataToSend(double lat, double lon, double speed, DateTime dateTime, int satellites, int battery, double bearing, char[] appStatus)
        {
            StringBuilder data2Send = new StringBuilder();
            data2Send.Append(lat.ToString("f6", TalvaLioCronoService.enUS));                     //lat
            data2Send.Append(",");
            data2Send.Append(lon.ToString("f6", TalvaLioCronoService.enUS));                     //lon
            data2Send.Append(",");
            // Date and time in en-US too, so the year is the Gregorian one whatever the device's calendar.
            data2Send.Append(dateTime.ToString("ddMMyy", TalvaLioCronoService.enUS));           //date
            data2Send.Append(",");
            data2Send.Append(dateTime.ToString("HHmmssff", TalvaLioCronoService.enUS));         //time
            data2Send.Append(",");
            data2Send.Append(speed.ToString("f1", TalvaLioCronoService.enUS));                   //speed
            data2Send.Append(",");
            data2Send.Append(satellites.ToString("f0", TalvaLioCronoService.enUS));              //satellites
            data2Send.Append(",");
            data2Send.Append(battery.ToString("f0", TalvaLioCronoService.enUS));                 //battery
            data2Send.Append(",");
            // A NaN bearing leaves the field empty but keeps its comma, so the field count stays
            // fixed.
            data2Send.Append(double.IsNaN(bearing) ? ("") : bearing.ToString("f0", TalvaLioCronoService.enUS));  //bearing
            data2Send.Append(",");
            data2Send.Append(appStatus[0].ToString());           //app status odometer
            data2Send.Append(appStatus[1].ToString());           //app status Gps
            data2Send.Append(appStatus[2].ToString());           //app status TalvaLio
            return data2Send.ToString();
        }

        /// <summary>
        /// Keeps a second round from starting while one is running. It is set before the worker
        /// starts and cleared in the worker's finally.
        /// </summary>
        private bool checkingInternetAndSendingData = false;
        private void CheckInternetAndSendData()
        {
            if (this.checkingInternetAndSendingData)
                return;

            try
            {
                // The cached queue size is refreshed before the flag is set and before anything is
                // sent.
                this.dataQueue.UpdateQueueSize();
                this.checkingInternetAndSendingData = true;

                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // The outcome is kept in InternetOk, while the ping status text is not
                        // used.
                        this.InternetOk = Rabbit2.Services.TalvaLioCrono.Web.GetPing(out string pingStatus);
                        if (this.InternetOk)
                        {
                            TalvaLioCronoService.AppStatus[2] = 'P';

                            if (dataQueue is null)
                                return;

                            // If the first send fails, the round ends with slot 2 still 'P'.
                            if (this.SendDataToWeb())
                                TalvaLioCronoService.AppStatus[2] = 'K';
                            else
                                return;

                            // Sends again while more than five items are queued. There is a 100 ms
                            // pause after each success, the loop stops at the first failure, and
                            // slot 2 shows 'Q'.
                            while (dataQueue.QueueSize > 5)
                            {
                                if (!this.SendDataToWeb())
                                    break;

                                TalvaLioCronoService.AppStatus[2] = 'Q';
                                System.Threading.Tasks.Task.Delay(100).Wait();
                            }
                        }
                        else
                        {
                            // Without internet, slot 2 becomes 'W' and the status shows the
                            // waiting text.
                            TalvaLioCronoService.AppStatus[2] = 'W';
                            this.sendStatusText = Rabbit2.Resources.Texts.Waiting + " Internet...";
                            this.sendStatusDescriptionText = Rabbit2.Resources.Texts.Waiting + " Internet...";
                            this.sendStatusTextColor = Color.LightGreen;
                        }
                   
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.TrackError(new Exception("TalvaLioCronoService_CheckInternetAndSendData ERROR!", ex));
                    }
                    finally
                    {
                        this.checkingInternetAndSendingData = false;
                    }
                });

            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(new Exception("TalvaLioCronoService_CheckInternetAndSendData ERROR!", ex));
            }
        }

        /// <summary>
        /// Returns true only on HTTP 200. A 405 reply clears the registration, so later positions
        /// and timer ticks stop recording and sending. Other codes show a red "ERRO" with the
        /// response text.
        /// </summary>
        private bool SendDataToWeb()
        {
                this.sendStatusText = Rabbit2.Resources.Texts.Sending + "...";
                this.sendStatusTextColor = Color.LightGreen;
                Models.SendDataFilesResponse response = this.dataQueue.SendData2Web();
                this.sendStatusDescriptionText = response.Response;

                if (response.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed)
                {
                    AppSettings.TalvaLioIsRegistered = false;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    this.sendStatusTextColor = Color.LightGreen;
                    this.sendStatusText = "OK";
                    this.sendStatusDescriptionText = "";
                }
                else
                {
                    this.sendStatusTextColor = Color.Red;
                    this.sendStatusText = "ERRO";
                    this.sendStatusDescriptionText = response.Response;
                }

                return response.StatusCode == System.Net.HttpStatusCode.OK;
        }

        /// <summary>
        /// While unregistered, it only refreshes the odometer line to the not-connected text.
        /// </summary>
        private bool timer60s()
        {
            if (AppSettings.TalvaLioIsRegistered)
            {
                this.CheckInternetAndSendData();
                dataQueue.UpdateQueueSize();
            }
            else
            {
                this.SetOdometerStatus(new DateTime(), 0);
            }

            // Keeps repeating while MainService is missing or its timers are running.
            return MainService.Instance == null || MainService.Instance.timerRun;
        }
        /// <summary>
        /// When registered, it writes a line such as "10:15:03.2 | OK | Precision[4.5m]". It writes
        /// only when the Odometers service and its TalvaLio view both exist.
        /// </summary>
        private void SetOdometerStatus(DateTime gpsTime, double accuracy)
        {
            string status = "";
            if(AppSettings.TalvaLioIsRegistered)
                status = string.Format("{0} | {1} | Precision[{2:f1}m]", gpsTime.ToString("HH:mm:ss.f"), sendStatusText, accuracy);
            else
                status = Rabbit2.Resources.Texts.NotConnected;

            if (OdometersService.Instance != null && OdometersService.Instance.OdometerViewTalvaLio != null)
                OdometersService.Instance.OdometerViewTalvaLio.Status = status;
        }
    }
}
