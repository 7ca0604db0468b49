/*
 * Starts the app's service singletons in a fixed order, runs periodic timers, and writes
 * regularity log records. RunService sets timerRun and starts four timers through InitTimers. It
 * then keeps its task alive until timerRun turns false. After five seconds, FirstRun calls Init,
 * which creates each service and reports progress in the static Status. Later code reaches the
 * services through their static Instance fields. AddNewLog reads StageNavigationService state and
 * writes LogTime rows to the shared LogsDb, which InitDbs must create first.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Rabbit2.Resources;
using Rabbit2.Services.Db;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Messages;
using Rabbit2.Services.TalvaLioCrono;
using Rabbit2.Services.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Rabbit2.Services
{
    public class MainService
    {
        /// <summary>
        /// Only Init sets this, and it happens before any service is created, so it stays set even
        /// if startup later throws.
        /// </summary>
        public static MainService Instance;
        /// <summary>
        /// Holds the text of the last startup step. Once it is non-null, later Init calls skip the
        /// whole startup block, including after a failed start.
        /// </summary>
        public static string Status;
        /// <summary>
        /// Raised on every UpdateClock tick with a null sender and the current DateTimeService
        /// time.
        /// </summary>
        public event EventHandler<DateTime> TimeChanged;
        /// <summary>
        /// Shared log store built by InitDbs. AddNewLog uses it without a null check, so a null
        /// store throws there and the catch tracks the exception.
        /// </summary>
        public static LogsDb LogsDb;

        /// <summary>
        /// Set true by RunService and false by Stop or when the run loop ends. Every repeating
        /// callback returns this value to the timer helper, and TalvaLioCronoService.timer60s also
        /// reads it.
        /// </summary>
        internal bool timerRun;

        private DateTime lastGCMinor = DateTimeService.Now;

        /// <summary>
        /// Becomes true only when every startup step finishes without rethrowing.
        /// </summary>
        public bool Started { get; private set; }

        private void Init()
        {
            // Both checks must pass, so startup runs at most once per process. A second
            // MainService still reaches the ServiceStartedMessage send below.
            if (MainService.Instance==null && MainService.Status==null) 
            {
                MainService.Instance = this;
                // The configured clock offset in milliseconds is applied to DateTimeService once,
                // before any service reads the time.
                DateTimeService.AddMilliseconds(AppSettings.TimeAdjust);
                Status = "Starting Sound Service...";
                // Sound Service and Rabbit Pilot Server failures are logged and startup continues,
                // as it does when the Rabbit Box port is in use; every other service failure is
                // rethrown and aborts startup, leaving Started false.
                try
                {
                    // The new object is not kept here, because callers use the static Instance
                    // fields instead.
                    new SoundService();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting Sound Service!";
                    ErrorLogger.TrackError(ex);
                    // The blocking 3-second wait keeps the error Status in place before startup
                    // moves on without sound.
                    Task.Delay(3000).Wait();
                }

                try
                {
                    Status = "Starting EncDec Service...";
                    new EncDecService();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting EncDec Service!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    // Rethrowing stops the remaining steps. Instance and Status are already set,
                    // so no retry happens, and the exception leaves Init through FirstRun.
                    throw ex;
                }

                try
                {
                    Status = "Starting Gps Service...";
                    new GpsService();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting Gps Service!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    throw ex;
                }

                try
                {
                    Status = "Starting Odometers Service...";
                    new OdometersService();
                }
                catch (System.Net.Sockets.SocketException)
                {
                    Status = "WARINING Rabbit Box port is in use!";
                    Task.Delay(3000).Wait();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting Odometers Service!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    throw ex;
                }

                try
                {
                    Status = "Starting OdoTrips Services...";
                    new OdoTripsServices();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting OdoTrips Services!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    throw ex;
                }

                try
                {
                    Status = "Starting Stage Navigation Service...";
                    new StageNavigationService();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting Stage Navigation Service!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    throw ex;
                }


                try
                {
                    Status = "Starting Box Buttons Service...";
                    new BoxButtonsService();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting Box Buttons Service!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    throw ex;
                }

                try
                {
                    Status = "Starting Rabbit Pilot Server...";
                    new RabbitPilotServer();
                }
                catch (Exception ex)
                {
                    Status = "ERROR starting Rabbit Pilot Server!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                }


                try
               {
                   Status = "Connecting Odometers...";
                   // Runs after the Odometers service has been constructed above, because it goes
                   // through OdometersService.Instance.
                   OdometersService.Instance.AutoConnect();
               }
               catch (Exception ex)
               {
                   Status = "ERROR Connecting Odometers!";
                   ErrorLogger.TrackError(ex);
                   Task.Delay(3000).Wait();
                   throw ex;
               }

               try
               {
                   Status = "Starting Auto Adjust By Gps Service...";
                   new AutoAdjustByGpsService();
               }
               catch (Exception ex)
               {
                   Status = "ERROR Starting Auto Adjust By Gps Service!";
                   ErrorLogger.TrackError(ex);
                   Task.Delay(3000).Wait();
                   throw ex;
               }

                // TalvaLio Crono starts after the GPS Service, since its constructor subscribes to
                // GpsService.Instance position events only if that instance exists.
                try
                {
                    Status = "Starting TalvaLio Crono Service...";
                    new TalvaLioCronoService();
                }
                catch (Exception ex)
                {
                    Status = "ERROR Starting TalvaLio Crono Service!";
                    ErrorLogger.TrackError(ex);
                    Task.Delay(3000).Wait();
                    throw ex;
                }


                Status = "All Services Started";
                Started = true;
                // The welcome is spoken only after the last step succeeds.
                SoundService.Instance.Speak(Texts.WelcomeToRabbit);


            }
            // Sent on every Init call, even when the startup block was skipped.
            MessagingCenter.Send(new ServiceStartedMessage(), "ServiceStartedMessage");
        }

        /// <summary>
        /// The timerRun guard keeps a second call from starting a second set of timers. The token
        /// goes only to Task.Run, so cancelling it never ends a loop that is already running.
        /// </summary>
        public async Task RunService(CancellationToken token)
        {
            if (!this.timerRun)
            {
                this.timerRun = true;
                await Task.Run(async () =>
                {
                    try
                    {
                        InitTimers();

                        while (this.timerRun)
                        {
                            // Polling every 50 ms holds the awaited task open, so awaiting
                            // RunService completes only after Stop clears timerRun.
                            await Task.Delay(50);
                        }
                    }
                    finally
                    {
                        // Resets the flag even if InitTimers throws, which lets RunService be
                        // started again.
                        this.timerRun = false;
                    }
                }, token);
            }
        }

        /// <summary>
        /// The clock and odometer timers start before Init has run. Their callbacks therefore allow
        /// for services that do not exist yet.
        /// </summary>
        private void InitTimers()
        {
            //waiting app loading and init services!
            Helpers.Timer.StartTimer(TimeSpan.FromSeconds(5), FirstRun);
            Helpers.Timer.StartTimer(TimeSpan.FromMilliseconds(100), UpdateClock);
            Helpers.Timer.StartTimer(TimeSpan.FromSeconds(1), CheckOdometerConnection);
            // AppSettings.SaveLogsInterval is read as seconds, only once when the timer starts.
            Helpers.Timer.StartTimer(TimeSpan.FromSeconds(AppSettings.SaveLogsInterval), LogTimes);
        }

        bool FirstRun()
        {
            Init();
            // Returning false makes this a one-shot startup call.
            return false;
        }

        bool UpdateClock()
        {
            try
            {
                var time = DateTimeService.Now;

                // The null check covers the ticks between timer start and Init, since the clock
                // ticks every 100 ms and Init waits 5 s.
                if (StageNavigationService.Instance != null)
                    StageNavigationService.Instance.UpdateChronometer();

                TimeChanged?.Invoke(null, time);
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }

            // Reports timerRun, so after Stop the timer helper is told false.
            return this.timerRun;
        }

        /// <summary>
        /// Clears timerRun first, so the callbacks report false on their next tick. It then stops
        /// GPS, disposes the pilot server, and notifies subscribers. The goodbye speech is queued
        /// and the caller blocks for 3 s.
        /// </summary>
        public void Stop()
        {
            this.timerRun = false;
            GpsService.Instance.Stop();
            RabbitPilotServer.Instance.Dispose();
            MessagingCenter.Send(new StopServiceTaskMessage(), "StopServiceTaskMessage");

            SoundService.Instance.Speak(Texts.Goodbye);
            System.Threading.Tasks.Task.Delay(3000).Wait();
        }

        /// <summary>
        /// Safe to call repeatedly, because only the first call with LogsDb still null creates the
        /// store.
        /// </summary>
        public static void InitDbs(string path)
        {
            if (LogsDb == null)
                LogsDb = new LogsDb(path);
        }

        private bool LogTimes()
        {
            try
            {
              // A periodic entry carries isAdjust false, so it is written only when
              // AppSettings.SaveLogs is on.
              AddNewLog(false,null,0);
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }

            return this.timerRun;
        }
        /// <summary>
        /// Each guard returns silently. Adjust entries ignore the SaveLogs setting, and nothing is
        /// written while connected as a pilot.
        /// </summary>
        public static void AddNewLog(bool isAdjust, string text, int adjustValue)
        {
            try
            {
                if (StageNavigationService.Instance == null)
                    return;

                if (!isAdjust && !AppSettings.SaveLogs)
                    return;

                if (AppSettings.IsConnectedAsPilot)
                    return;

                var srv = StageNavigationService.Instance;

                if (srv.RegularityData == null)
                    return;

                if (srv.StageNavigator == null)
                    return;

                if (srv.OdoTrip == null)
                    return;

                var sub = srv.StageNavigator.SubStageActual;

                // Only timed sub-stages are logged; Link and Neutral sections are skipped.
                if (sub == null || sub.Type == SubStageType.Link || sub.Type == SubStageType.Neutral)
                    return;

              
                // A negative chronometer deletes this stage's logs and returns. For example, a
                // chronometer of −5 s clears the stage's rows instead of adding one.
                if (srv.RegularityData.Chronometer < TimeSpan.Zero)
                {
                    LogsDb.DeleteLogs(srv.StageNavigator.Stage.Name);
                    return;
                }

                // No record is written at the finish or before the trip has covered any distance.
                if (srv.StageNavigator.InFin || srv.OdoTrip.Km <= 0)
                    return;

                var log = new LogTime();

                log.CreatedAt = DateTimeService.Now;
                log.Cronometer = srv.RegularityData.Chronometer;
                log.Stage = srv.StageNavigator.Stage.Name;
                log.SubStage = "S" + sub.Number;
                log.Km = (float)srv.OdoTrip.Km;
                // For adjust entries, the caller's text replaces the computed time-to-ideal text.
                log.TimeToIdeal = isAdjust ? text : srv.RegularityData.TimeToIdealText;
                log.Speed = (float)srv.OdoTrip.Speed;
                log.IsAdjust = isAdjust;
                log.AdjustValue = adjustValue;

                // Coordinates are filled only when GPS has a last position; otherwise they keep
                // their defaults.
                if (GpsService.Instance != null && GpsService.Instance.lastPosition != null)
                {
                    log.Latitude = GpsService.Instance.lastPosition.Latitude;
                    log.Longitude = GpsService.Instance.lastPosition.Longitude;
                }

                LogsDb.SaveLogTimeAsync(log);
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs every second. The ?. skips the check until the Odometers service exists.
        /// </summary>
        private bool CheckOdometerConnection()
        {
            try
            {
                OdometersService.Instance?.CheckConnection();
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }

            return this.timerRun;
        }

        /// <summary>
        /// Any status other than Granted, such as Denied or Unknown, counts as still needing
        /// permission.
        /// </summary>
        public async Task<bool> NeedPermissions()
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

            if (status != Xamarin.Essentials.PermissionStatus.Granted)
                return true;

            return false;
        }

        /// <summary>
        /// Requests permission only if the check is not Granted. Location updates restart only when
        /// the final status is Granted and GpsService reports its updates as started.
        /// </summary>
        public async Task RequestPermissions()
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

            if (status != Xamarin.Essentials.PermissionStatus.Granted)
                status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

            if (status == Xamarin.Essentials.PermissionStatus.Granted && GpsService.Instance.locator_LocationUpdates_IsStarted)
                GpsService.Instance.StartLocationUpdates();

        }
    }
}
