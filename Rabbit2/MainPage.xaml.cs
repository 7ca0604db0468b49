using System;
using Rabbit2.Controls;
using Rabbit2.Services;
using Rabbit2.Services.Messages;
using Xamarin.Forms;

namespace Rabbit2
{
    /// <summary>
    /// The navigation screen: the controls are wired to the services once they have started.
    /// </summary>
    public partial class MainPage : MyContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            bottomButtons.OnReverseOdometerTappedEvent += BottomButtons_OnReverseOdometerTapped;
            MessagingCenter.Subscribe<ServiceStartedMessage>(this, "ServiceStartedMessage", (message) =>
                Device.BeginInvokeOnMainThread(ServicesStarted));
        }

        private void ServicesStarted()
        {
            MessagingCenter.Unsubscribe<ServiceStartedMessage>(this, "ServiceStartedMessage");
            MainService.Instance.TimeChanged += topBar.TimeChangedEvent;
            MainService.Instance.TimeChanged += MainService_TimeChanged;
            regularity.SetRegularityData(StageNavigationService.Instance.RegularityData);
            trip.SetOdoTrip(StageNavigationService.Instance.OdoTrip, lap);
            lap.SetBoxButtonsEvents();
            undoAdjust.Init();
            wheelMonitor.Init();
            // The checkpoint alert follows the GPS service from its constructor.
            pcAlert.Content = new TalvaLioPcAlert();
        }

        private void MainService_TimeChanged(object sender, DateTime e)
        {
            // The trip and regularity controls show their cached texts only when asked.
            Device.BeginInvokeOnMainThread(() =>
            {
                trip.UpdateUI();
                regularity.UpdateUI();
            });
        }

        public override void Dispose()
        {
            // The checkpoint alert stops following the GPS service with the page.
            (pcAlert.Content as TalvaLioPcAlert)?.Dispose();
        }

        private void BottomButtons_OnReverseOdometerTapped()
        {
            AppSettings.ReversedKm = !AppSettings.ReversedKm;
            bottomButtons.ReverseOdometer();
        }
    }
}
