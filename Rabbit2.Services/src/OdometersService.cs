/*
 * Owns every odometer view and the sources that feed them, reachable through the static Instance
 * set by the constructor. The constructor builds the views, fills the flat and grouped lists,
 * restores the selected odometer from settings (falling back to the default id), sizes the
 * calibration baseline to the flat list, then creates the GPS, box, pilot and test sources and
 * hooks the box and test pulse events. Each pulse event averages the two sensors into an Average
 * view and raises its data update, which OdoTripsServices consumes when that view is selected.
 * Calibration takes two calls: CalibartionStart snapshots pulse totals, then CalibartionEnd
 * derives R from a known distance. CheckConnection derives the connection flag and message from
 * the selected source's status and the age of its last pulse.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Models;
using Rabbit2.Services.Odometers;
using Xamarin.Forms;
using R = Rabbit2.Resources.Texts;

namespace Rabbit2.Services
{
    public class OdometersService
    {
        /// <summary>
        /// Last constructed service; OdoTripsServices and CheckConnection reach it through this
        /// field.
        /// </summary>
        public static OdometersService Instance;

        /// <summary>
        /// Sources; each receives its view odometers at construction, and the box and test sources
        /// report pulses through events handled below.
        /// </summary>
        public GpsOdometer         GpsOdometer;
        public RabbitTestOdometer  RabbitTestOdometer;
        public RabbitBoxOdometer   RabbitBoxOdometer;
        public RabbitPilotClient   RabbitPilotClient;

        /// <summary>
        /// View odometers. Their Id strings are what AppSettings.SelectedOdometerId stores and what
        /// AutoConnect tests by substring, so renaming an id affects both.
        /// </summary>
        public Odometer OdometerViewGpsKmh;
        public Odometer OdometerViewGpsMph;
        public Odometer OdometerViewRabbitBoxS1;
        public Odometer OdometerViewRabbitBoxS2;
        public OdometerAverage OdometerViewRabbitBoxAverage;
        public OdometerWheelMonitor OdometerViewRabbitBoxWheelMonitor;
        public Odometer OdometerViewRabbitPilotClient;
        /// <summary>
        /// Typed as Gps but never put in the flat list, so it cannot be selected, zeroed or
        /// calibrated here.
        /// </summary>
        public Odometer OdometerViewTalvaLio;
        public Odometer OdometerViewRabbitTestS1;
        public Odometer OdometerViewRabbitTestS2;
        public OdometerAverage OdometerViewRabbitTestAverage;
        public OdometerWheelMonitor OdometerViewRabbitTestWheelMonitor;

        /// <summary>
        /// Index order here is the order pulsesWhenStartCalibration uses; selection looks ids up
        /// only in this list.
        /// </summary>
        public ObservableCollection<Odometer> OdometersList { get; }
        public ObservableCollection<OdometerGroup> OdometersGroupedList { get; }
        /// <summary>
        /// Changed through SelectOdometer, which raises SelectedOdometerChanged; the constructor
        /// sets it without raising the event.
        /// </summary>
        public Odometer SelectedOdometer { get; private set; }
        public event EventHandler<Odometer> SelectedOdometerChanged;
        public event EventHandler<MessageTypes> OnBoxMessage;
        /// <summary>
        /// Relays messages from both the box and the test source through one public event.
        /// </summary>
        private void OnBoxMessageHandler(object sender, MessageTypes e)
        {
            OnBoxMessage?.Invoke(sender,e);
        }

        /// <summary>
        /// Written by CheckConnection; a true value is what enables its reconnect and
        /// lost-connection branches.
        /// </summary>
        public bool IsConnected;
        public string IsConnectedMessage;
        /// <summary>
        /// Pulse totals captured by CalibartionStart, aligned by index with OdometersList as it
        /// stood at the time of capture.
        /// </summary>
        public decimal[] pulsesWhenStartCalibration;
        public CalibrationHistory CalibrationHistory;

        public OdometersService()
        {
            Instance = this;

            // The Average and WheelMonitor views start as NotConnected, every other view as
            // WaitingData.
            this.OdometerViewGpsKmh = new Odometer()
            {
                Id   = "GpsKmh",
                Type = OdometerTypes.Gps,
                Name = "Km/h (Metric)",
                Status = R.WaitingData,
            };
            this.OdometerViewGpsMph = new Odometer()
            {
                Id   = "GpsMph",
                Type = OdometerTypes.Gps,
                Name = "MPH (Imperial)",
                Status = R.WaitingData,
            };
            this.OdometerViewRabbitBoxS1 = new Odometer()
            {
                Id   = "RabbitBoxS1",
                Type = OdometerTypes.RabbitBox,
                Name = $"Sensor 1",
                Status = R.WaitingData,
            };
            this.OdometerViewRabbitBoxS2 = new Odometer()
            {
                Id   = "RabbitBoxS2",
                Type = OdometerTypes.RabbitBox,
                Name = $"Sensor 2",
                Status = R.WaitingData,
            };
            this.OdometerViewRabbitBoxAverage = new OdometerAverage()
            {
                Id   = "RabbitBoxAverage",
                Type = OdometerTypes.RabbitBox,
                Name = $"{R.Average} (S1 y S2)",
                Status = R.NotConnected,
            };
            this.OdometerViewRabbitBoxWheelMonitor = new OdometerWheelMonitor()
            {
                Id   = "RabbitBoxWheelMonitor",
                Type = OdometerTypes.RabbitBox,
                Name = $"WheelMonitor (S1 y S2)",
                Status = R.NotConnected,
            };
            this.OdometerViewRabbitPilotClient = new Odometer()
            {
                Id   = "RabbitPilot",
                Type = OdometerTypes.RabbitPilot,
                Name = Resources.Texts.UseAsRabbitPilot,
                Status = R.WaitingData,
            };
            this.OdometerViewTalvaLio = new Odometer()
            {
                Id   = "TalvaLio",
                Type = OdometerTypes.Gps,
                Name = Resources.Texts.TalvaLioCronoDesc1,
                Status = R.WaitingData,
            };
            this.OdometerViewRabbitTestS1 = new Odometer()
            {
                Id   = "RabbitTestS1",
                Type = OdometerTypes.RabbitTest,
                Name = $"Sensor 1",
                Status = R.WaitingData,
            };
            this.OdometerViewRabbitTestS2 = new Odometer()
            {
                Id   = "RabbitTestS2",
                Type = OdometerTypes.RabbitTest,
                Name = $"Sensor 2",
                Status = R.WaitingData,
            };
            this.OdometerViewRabbitTestAverage = new OdometerAverage()
            {
                Id   = "RabbitTestAverage",
                Type = OdometerTypes.RabbitTest,
                Name = $"{R.Average} (S1 y S2)",
                Status = R.NotConnected,
            };
            this.OdometerViewRabbitTestWheelMonitor = new OdometerWheelMonitor()
            {
                Id   = "RabbitTestWheelMonitor",
                Type = OdometerTypes.RabbitTest,
                Name = $"WheelMonitor (S1 y S2)",
                Status = R.NotConnected,
            };

            this.OdometersList        = new ObservableCollection<Odometer>();
            this.OdometersGroupedList = new ObservableCollection<OdometerGroup>();
            PopulateOdometerLists();
            // The stored id may name a view not in the flat list, for example a test view after
            // ShowRabbitTest is turned off; then the default id is saved and selected, and Single
            // requires that default to be present.
            this.SelectedOdometer = this.OdometersList.SingleOrDefault(o=>o.Id == AppSettings.SelectedOdometerId);
            if (this.SelectedOdometer == null)
            {
                AppSettings.SelectedOdometerId = AppSettings.GetDefaultOdometerId();
                this.SelectedOdometer = this.OdometersList.Single(o=>o.Id == AppSettings.SelectedOdometerId);
            }

            // Until CalibartionStart runs, the baseline is all zeros, so CalibartionEnd would
            // measure each odometer's entire pulse total.
            pulsesWhenStartCalibration = new decimal[this.OdometersList.Count];

            this.GpsOdometer = new GpsOdometer(this.OdometerViewGpsKmh, this.OdometerViewGpsMph);

            this.RabbitBoxOdometer = new RabbitBoxOdometer(
                this.OdometerViewRabbitBoxS1,
                this.OdometerViewRabbitBoxS2,
                AppSettings.RRabbitBoxS1,
                AppSettings.RRabbitBoxS2);
            // Pulse updates from the box recompute the Average view; both sources' messages go out
            // through OnBoxMessage.
            this.RabbitBoxOdometer.OnPulsesUpdate += RabbitBoxOdometer_OnPulsesUpdate;
            this.RabbitBoxOdometer.OnBoxMessage   += OnBoxMessageHandler;

            this.RabbitPilotClient = new RabbitPilotClient(
                this.OdometerViewRabbitPilotClient);

            this.RabbitTestOdometer = new RabbitTestOdometer(
                this.OdometerViewRabbitTestS1,
                this.OdometerViewRabbitTestS2,
                AppSettings.RRabbitTestS1,
                AppSettings.RRabbitTestS2);
            this.RabbitTestOdometer.OnPulsesUpdate += RabbitTestOdometer_OnPulsesUpdate;
            this.RabbitTestOdometer.OnBoxMessage   += OnBoxMessageHandler;

            // Loaded once here; CalibartionEnd and SetFineTune append to it with a tag.
            this.CalibrationHistory = CalibrationHistory.LoadData();
        }

        /// <summary>
        /// Same averaging as the box handler, but the wheel monitor update runs inline on the
        /// calling thread.
        /// </summary>
        private void RabbitTestOdometer_OnPulsesUpdate(object sender, PulsesUpdate e)
        {
            try
            {
                // Km comes from the sensor views, speed from the event. Example: S1 at 10.000 and
                // S2 at 10.020 give 10.010; with the average previously at 10.000, kmDiff is
                // 0.010.
                decimal newKm   = (this.OdometerViewRabbitTestS1.Km     + this.OdometerViewRabbitTestS2.Km)     / 2;
                decimal kmDiff  = newKm - this.OdometerViewRabbitTestAverage.Km;
                decimal newSpd  = (e.speedS1     + e.speedS2)     / 2;
                this.OdometerViewRabbitTestAverage.Km = newKm;
                this.OdometerViewRabbitTestAverage.Speed = newSpd;
                this.OdometerViewRabbitTestAverage.Status = $"{DateTimeService.Now.ToString("HH:mm:ss.f")} | Km[{this.OdometerViewRabbitTestAverage.Km:f3}]";
                // DateTime.Now here matches the clock CheckConnection compares against in its
                // five-second staleness test.
                this.OdometerViewRabbitTestAverage.LastPulseUpdate = DateTime.Now;
                this.OdometerViewRabbitTestAverage.TriggerDataUpdated(newKm,kmDiff);
            }
            catch (Exception ex)
            {
                Services.Helpers.ErrorLogger.TrackError(new ApplicationException("RabbitTestOdometer_OnPulsesUpdate CALC AVERAGE ERROR: " + AppSettings.RabbitBoxNumber,ex));
            }
            // A separate try keeps a failed average from skipping the wheel monitor, and each
            // failure is logged with the box number.
            try
            {
                this.OdometerViewRabbitTestWheelMonitor.CalcUpdate(sender, e);
            }
            catch (Exception ex)
            {
                Services.Helpers.ErrorLogger.TrackError(new ApplicationException("RabbitTestOdometer_OnPulsesUpdate MONITOR ERROR: " + AppSettings.RabbitBoxNumber,ex));
            }
        }

        private void RabbitBoxOdometer_OnPulsesUpdate(object sender, PulsesUpdate e)
        {
            try
            {
                decimal newKm   = (this.OdometerViewRabbitBoxS1.Km     + this.OdometerViewRabbitBoxS2.Km)     / 2;
                decimal kmDiff  = newKm - this.OdometerViewRabbitBoxAverage.Km;
                decimal newSpd  = (e.speedS1     + e.speedS2)     / 2;
                this.OdometerViewRabbitBoxAverage.Km = newKm;
                this.OdometerViewRabbitBoxAverage.Speed = newSpd;
                this.OdometerViewRabbitBoxAverage.Status = $"{DateTimeService.Now.ToString("HH:mm:ss.f")} | Km[{this.OdometerViewRabbitBoxAverage.Km:f3}]";
                this.OdometerViewRabbitBoxAverage.LastPulseUpdate = DateTime.Now;
                this.OdometerViewRabbitBoxAverage.TriggerDataUpdated(newKm,kmDiff);
            }
            catch (Exception ex)
            {
                Services.Helpers.ErrorLogger.TrackError(new ApplicationException("RabbitBoxOdometer_OnPulsesUpdate CALC AVERAGE ERROR: " + AppSettings.RabbitBoxNumber,ex));
            }
            // The wheel monitor runs on a thread-pool task whose result is discarded, so the
            // handler returns without waiting; errors are only logged inside the task.
            _ = System.Threading.Tasks.Task.Run(()=>{
                try
                {
                    this.OdometerViewRabbitBoxWheelMonitor.CalcUpdate(sender, e);
                }
                catch (Exception ex)
                {
                    Services.Helpers.ErrorLogger.TrackError(new ApplicationException("RabbitBoxOdometer_OnPulsesUpdate MONITOR ERROR: " +  AppSettings.RabbitBoxNumber, ex));
                }
            });
        }

        /// <summary>
        /// Connects only the source matching the selected id, tested with Contains, so both
        /// RabbitBoxS1 and RabbitBoxAverage trigger the box. The box connect runs on the calling
        /// thread; any exception from any of the connects is swallowed.
        /// </summary>
        public void AutoConnect()
        {
            if (!string.IsNullOrEmpty(AppSettings.RabbitBoxNumber) && AppSettings.SelectedOdometerId.Contains("RabbitBox"))
            {
                try
                {
                    this.RabbitBoxOdometer.Connect(AppSettings.RabbitBoxNumber);
                }
                catch {}
            }
            if (!string.IsNullOrEmpty(AppSettings.RabbitTestIP) && AppSettings.SelectedOdometerId.Contains("RabbitTest"))
            {
                _ = System.Threading.Tasks.Task.Run(()=>{
                    try
                    {
                        this.RabbitTestOdometer.ConnectBoxTcp(AppSettings.RabbitTestIP, 10);
                    }
                    catch {}
                });
            }
            // The pilot link, also off the calling thread: it waits up to 2.5 s for the co-driver.
            if (!string.IsNullOrEmpty(AppSettings.RabbitPilotServer) && AppSettings.SelectedOdometerId.Contains("RabbitPilot"))
            {
                _ = System.Threading.Tasks.Task.Run(()=>{
                    try
                    {
                        this.RabbitPilotClient.Connect(AppSettings.RabbitPilotServer);
                    }
                    catch {}
                });
            }
        }

        /// <summary>
        /// The flat list and the grouped list are built separately and must stay in step. Ids in
        /// the flat list drive selection and the calibration indices. The TalvaLio view and the
        /// wheel monitors appear only in groups or nowhere, so they cannot be selected by id.
        /// </summary>
        public void PopulateOdometerLists()
        {
            // Clearing first lets this run again without duplicating entries; the groups are
            // rebuilt as new objects each time.
            this.OdometersList.Clear();
            this.OdometersList.Add(this.OdometerViewGpsKmh);
            this.OdometersList.Add(this.OdometerViewGpsMph);
            this.OdometersList.Add(this.OdometerViewRabbitBoxS1);
            this.OdometersList.Add(this.OdometerViewRabbitBoxS2);
            this.OdometersList.Add(this.OdometerViewRabbitBoxAverage);
            this.OdometersList.Add(this.OdometerViewRabbitPilotClient);

            this.OdometersGroupedList.Clear();
            // ShowOptions is set only for the two sensor groups, Rabbit Box and Rabbit Connect.
            this.OdometersGroupedList.Add(new OdometerGroup("GPS", "ic_comm.png", false) {
                this.OdometerViewGpsKmh,
                this.OdometerViewGpsMph,
            });
            this.OdometersGroupedList.Add(new OdometerGroup("Rabbit Box", "ic_wheel.png", true) {
                this.OdometerViewRabbitBoxS1,
                this.OdometerViewRabbitBoxS2,
                this.OdometerViewRabbitBoxAverage,
            });
            this.OdometersGroupedList.Add(new OdometerGroup(Resources.Texts.UseAsRabbitPilot, "ic_pilot.png", false) {
                this.OdometerViewRabbitPilotClient,
            });
            this.OdometersGroupedList.Add(new OdometerGroup("TalvaLio Crono", "ic_crono.png", false) {
                this.OdometerViewTalvaLio,
            });

            // Test views are appended after the six base entries, so their indices follow and the
            // flat list then holds nine entries.
            if (AppSettings.ShowRabbitTest)
            {
                this.OdometersList.Add(this.OdometerViewRabbitTestS1);
                this.OdometersList.Add(this.OdometerViewRabbitTestS2);
                this.OdometersList.Add(this.OdometerViewRabbitTestAverage);
                
                this.OdometersGroupedList.Add(new OdometerGroup("Rabbit Connect", "ic_computer.png", true) {
                    this.OdometerViewRabbitTestS1,
                    this.OdometerViewRabbitTestS2,
                    this.OdometerViewRabbitTestAverage,
                });
            }
        }

        /// <summary>
        /// GPS counts as connected whatever its permission; box, test and pilot count only while
        /// Connected or Connecting, and a missing source or unknown type gives false.
        /// </summary>
        public bool SelectedOdometerIsConnectedOrConnecting()
        {
            if (this.SelectedOdometer == null)
            {
                return false;
            }
            else
            {
                switch (this.SelectedOdometer.Type)
                {
                    case OdometerTypes.Gps:
                        return true;

                    case OdometerTypes.RabbitTest:
                        return this.RabbitTestOdometer != null &&
                            (this.RabbitTestOdometer.ConnectionStatus == ConnectionStatus.Connected 
                            || this.RabbitTestOdometer.ConnectionStatus == ConnectionStatus.Connecting);

                    case OdometerTypes.RabbitBox:
                        return this.RabbitBoxOdometer != null &&
                            (this.RabbitBoxOdometer.ConnectionStatus == ConnectionStatus.Connected 
                            || this.RabbitBoxOdometer.ConnectionStatus == ConnectionStatus.Connecting);
                    
                    case OdometerTypes.RabbitPilot:
                        return this.RabbitPilotClient != null && 
                            (this.RabbitPilotClient.ConnectionStatus == ConnectionStatus.Connected
                            || this.RabbitPilotClient.ConnectionStatus == ConnectionStatus.Connecting);
                    
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// GPS status comes from its permission; the other three sources refresh their own
        /// connection status.
        /// </summary>
        public void UpdateAllStatus()
        {
            this.UpdateGpsStatus();
            this.RabbitBoxOdometer.UpdateConnectionStatus();
            this.RabbitPilotClient.UpdateConnectionStatus();
            this.RabbitTestOdometer.UpdateConnectionStatus();
        }

        private void UpdateGpsStatus()
        {
            var gpsPermission = this.GpsOdometer.GetPermissionStatus();
            if (gpsPermission != GpsPermission.Granted)
            {
                // The permission value's name is the resource key; ResourceManager.GetString
                // yields null when no such key exists.
                this.OdometerViewGpsKmh.Status =  R.ResourceManager.GetString(gpsPermission.ToString());
                this.OdometerViewGpsMph.Status =  R.ResourceManager.GetString(gpsPermission.ToString());
            }
            else 
            {
                this.OdometerViewGpsKmh.Status =  R.WaitingData;
                this.OdometerViewGpsMph.Status =  R.WaitingData;
            }
        }

        public void SelectOdometer(string odometerId)
        {
            // Single throws if the id is not in the flat list; that happens before the setting is
            // saved or the event raised, so nothing changes on a bad id.
            this.SelectedOdometer = this.OdometersList.Single(o=>o.Id == odometerId);
            AppSettings.SelectedOdometerId = odometerId;
            this.SelectedOdometerChanged?.Invoke(this,this.SelectedOdometer);
        }

        public void SetAllZero()
        {
            // Only flat-list entries are reset; the TalvaLio view and the wheel monitors keep
            // their km.
            foreach(var o in this.OdometersList)
            {
                o.Km = decimal.Zero;
            }
        }
        public void CalibartionStart()
        {
            // Zeroing comes first so the km reported at CalibartionEnd is measured from this
            // point; the baseline array is reallocated so its length matches the current list.
            SetAllZero();
            this.pulsesWhenStartCalibration = new decimal[this.OdometersList.Count];
            for(int i=0; i<pulsesWhenStartCalibration.Length;i++)
            {
                this.pulsesWhenStartCalibration[i] = OdometersList[i].PulsesTotal;
            }
        }

        /// <summary>
        /// R is derived as metres per pulse: a known distance of 2.000 km over 4000 new pulses
        /// gives 2000 / 4000 = 0.5. Odometers without new pulses keep their R and only take the
        /// known km.
        /// </summary>
        public void CalibartionEnd(decimal km)
        {
            for(int i=0; i<pulsesWhenStartCalibration.Length;i++)
            {
                decimal deltaPulses = OdometersList[i].PulsesTotal - pulsesWhenStartCalibration[i];
                // Taken before Km is overwritten: an odometer reading 1.950 against a known 2.000
                // gets a correction of 0.050, and one reading 2.100 gets -0.100.
                decimal newKmDiff   = km - OdometersList[i].Km;
                if (deltaPulses > decimal.Zero)
                {
                    decimal newR        = km * 1000 / (deltaPulses);
                    // Only a non-positive km, such as zero, fails this test, and then the odometer
                    // is left entirely unchanged.
                    if (newR > decimal.Zero)
                    {
                        // IsCalibrating is held only around TriggerDataUpdated, which lets
                        // OdoTripsServices pass a negative difference through to the trips.
                        OdometersList[i].IsCalibrating = true;
                        OdometersList[i].R = newR; 
                        OdometersList[i].Km = km; 
                        OdometersList[i].TriggerDataUpdated(km, newKmDiff);
                        OdometersList[i].IsCalibrating = false;
                        // The selected odometer is normally this same list entry, already updated
                        // above; only a different object with the same id is updated here, so the
                        // trips do not get the correction twice.
                        if (this.SelectedOdometer != null && this.SelectedOdometer != OdometersList[i] && this.SelectedOdometer.Id == OdometersList[i].Id)
                        {
                            this.SelectedOdometer.IsCalibrating = true;
                            this.SelectedOdometer.R = newR;
                            this.SelectedOdometer.Km = km;
                            this.SelectedOdometer.TriggerDataUpdated(km, newKmDiff);
                            this.SelectedOdometer.IsCalibrating = false;
                        }
                    }
                }
                else
                {
                    OdometersList[i].IsCalibrating = true;
                    OdometersList[i].Km = km; 
                    OdometersList[i].TriggerDataUpdated(km, newKmDiff);
                    OdometersList[i].IsCalibrating = false;
                }
            }
            // Called once after every odometer has been handled, tagged CAL.
            this.CalibrationHistory.AddActualRs("CAL");
        }

        /// <summary>
        /// percent is a fraction, not a percentage: 0.01 turns an R of 0.5 into 0.505. It scales
        /// every flat-list R, GPS views included, and zero returns without touching the history.
        /// </summary>
        public void SetFineTune(decimal percent)
        {
            if (percent != decimal.Zero)
            {
                foreach(var o in this.OdometersList)
                {
                    o.R *= 1 + percent;
                }
                this.CalibrationHistory.AddActualRs(R.FineTuneSymbol);
            }
        }

        /// <summary>
        /// Sets IsConnected and IsConnectedMessage for the selected odometer. Reconnects and the
        /// no-data log fire only when IsConnected was true, and this call then sets it false, so a
        /// stalled source is retried once until data flows again.
        /// </summary>
        internal void CheckConnection()
        {
            if (this.SelectedOdometer != null)
            {
                if (!this.SelectedOdometerIsConnectedOrConnecting())
                {
                    // Logged only when a box that was seen as connected and moving drops out.
                    if (this.IsConnected && this.SelectedOdometer.Type == OdometerTypes.RabbitBox && this.SelectedOdometer.Speed > decimal.Zero)
                    {
                        Services.Helpers.ErrorLogger.TrackError(new ApplicationException("CheckConnection LOST CONNECTION RabbitBox: " + AppSettings.RabbitBoxNumber));
                    }
                    this.IsConnected        = false;
                    this.IsConnectedMessage = this.SelectedOdometer.Type.ToString() + ": " + R.NotConnected;
                }
                else
                {
                    // Data counts as stale after five seconds: a last pulse at 12:00:00 checked at
                    // 12:00:06 takes this branch.
                    if (this.SelectedOdometer.LastPulseUpdate.AddSeconds(5) < DateTime.Now)
                    {
                        if (this.IsConnected && this.SelectedOdometer.Type == OdometerTypes.RabbitBox)
                        {
                            if (this.SelectedOdometer.Speed > decimal.Zero)
                            {
                                Services.Helpers.ErrorLogger.TrackError(new ApplicationException("CheckConnection NO DATA RabbitBox: " + AppSettings.RabbitBoxNumber));
                            }
                            // AutoConnect re-runs the connect chosen by the stored id, which for a
                            // selected box is the box.
                            OdometersService.Instance.AutoConnect();
                        }
                        if (this.IsConnected && this.SelectedOdometer.Type == OdometerTypes.RabbitPilot)
                        {
                            // This pilot reconnect runs on the calling thread, unlike the one in
                            // AutoConnect.
                            OdometersService.Instance.RabbitPilotClient.Connect(AppSettings.RabbitPilotServer);
                        }
                        this.IsConnected        = false;
                        this.IsConnectedMessage = this.SelectedOdometer.Type.ToString() + ": " + R.WaitingData;
                    }
                    else
                    {
                        // Fresh data within five seconds is the only path that sets IsConnected
                        // true.
                        this.IsConnected        = true;
                        this.IsConnectedMessage = this.SelectedOdometer.Type.ToString() + ": OK";
                    }
                }
            }
            else
            {
                this.IsConnected        = false;
                this.IsConnectedMessage = R.Odometer + ": " + R.NotConnected;
            }
        }
    }
}
