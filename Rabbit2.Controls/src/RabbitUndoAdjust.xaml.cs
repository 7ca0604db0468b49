/*
 * Shows pending adjustment alerts from the logs database and lets the user undo or dismiss each
 * one. Init binds the list to the alert collection and subscribes to the main service's time ticks
 * and the collection's change events; Finish detaches them and unbinds under the same setting
 * check, so the two are meant to be called as a pair. Each tick triggers a background cleanup of
 * old alerts, and each collection change updates visibility on the main thread. Undo asks for
 * confirmation, removes the alert and records a lap that reverses the adjustment.
 */
namespace Rabbit2.Controls
{
    using Syncfusion.XForms.PopupLayout;
    using System;
    using System.Collections.Specialized;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Rabbit2.Controls.Popups;
    using Rabbit2.Resources;
    using Rabbit2.Services;
    using Rabbit2.Services.Db;
    using Rabbit2.Services.Helpers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitUndoAdjust : ContentView
    {
        /// <summary>
        /// Second of the tick that last ran cleanup; starting at 0 means a first tick at second 0
        /// is skipped until a different second arrives.
        /// </summary>
        private int lastSecond = 0;
        
        public RabbitUndoAdjust()
        {
            this.InitializeComponent();

            this.OnClickUndo = new Command<LogTime>(this.OnClickUndoCommand);
            this.OnClickClose = new Command<LogTime>(this.OnClickCloseCommand);
        }

        public void Init()
        {
            if (MainService.Instance != null && AppSettings.UndoAdjustAlert)
            {
                MainService.Instance.TimeChanged += this.MainService_TimeChanged;
                MainService.LogsDb.TimesAdjustsAlert.CollectionChanged += TimesAdjustsAlert_CollectionChanged;    
                BindableLayout.SetItemsSource(list, MainService.LogsDb.TimesAdjustsAlert);
                // The panel is shown only when the alert collection holds at least one entry.
                this.IsVisible = MainService.LogsDb.TimesAdjustsAlert.Count > 0;
            }
        }

        private void TimesAdjustsAlert_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MainService.LogsDb.TimesAdjustsAlert != null)
            {
                // The cleanup runs on a pool thread, so collection changes can arrive off the UI
                // thread and the visibility update is marshalled back.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.IsVisible = MainService.LogsDb.TimesAdjustsAlert.Count > 0;
                });
            }
        }

        public void Finish()
        {
            if (MainService.Instance != null && AppSettings.UndoAdjustAlert)
            {
                MainService.Instance.TimeChanged -= this.MainService_TimeChanged;
                MainService.LogsDb.TimesAdjustsAlert.CollectionChanged -= TimesAdjustsAlert_CollectionChanged;
                BindableLayout.SetItemsSource(list, null);
            }
        }
        
        private void MainService_TimeChanged(object sender, DateTime e)
        {
            // Cleanup runs off the event thread so the database work does not block the time tick.
            Task.Run(() =>
            {
                try
                {
                    // The undo-alert cleanup runs at most once per distinct second value; lastSecond is
                    // updated only when StageNavigationService.Instance exists, so the check
                    // repeats until it does.
                    if (this.lastSecond != e.Second)
                    {
                        if (StageNavigationService.Instance != null)
                        {
                            this.lastSecond = e.Second;
                            MainService.LogsDb.RemoveOldLogsAdjustsToAlerts();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so a failed cleanup is retried on the next new
                    // second.
                    ErrorLogger.TrackErrorPerMinute(new Exception("Error on RabbitUndoAdjust." + nameof(MainService_TimeChanged), ex));
                }
            });
        }
        
        public ICommand OnClickUndo { get; set; }
        
        private void OnClickUndoCommand(object logTime)
        {
            SoundService.Instance.Beep();

            LogTime lt = (LogTime)logTime;
            
            SfConfirm conf = new SfConfirm(Texts.UndoAdjust, lt.TimeToIdeal, (ok) =>
            {
                if (ok)
                {
                    // Negates the adjustment and divides by 1000, so an AdjustValue of 250 gives
                    // undoKm of -0.25.
                    decimal undoKm = ((decimal)lt.AdjustValue * -1) / 1000.0m;
                    MainService.LogsDb.RemoveOneLogsAdjustsToAlerts(lt.Id.Value);
                    // The value returned by LapStart becomes the lap's starting distance, and
                    // finishing at that value plus undoKm records the reversal under the label
                    // "Undo".
                    decimal lapKm = StageNavigationService.Instance.OdoTrip.LapStart();
                    StageNavigationService.Instance.OdoTrip.LapFinish(lapKm + undoKm, "Undo");
                }
            });
            conf.Show();
        }
        
        public ICommand OnClickClose { get; set; }

        private void OnClickCloseCommand(object logTime)
        {
            SoundService.Instance.Beep();
            
            LogTime lt = (LogTime)logTime;
            // Dismissing removes the alert without touching the trip distance.
            MainService.LogsDb.RemoveOneLogsAdjustsToAlerts(lt.Id.Value);
        }
    }
}
