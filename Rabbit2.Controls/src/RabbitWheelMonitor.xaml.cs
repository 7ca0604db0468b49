/*
 * Shows a wheel monitor's status in a label and keeps the view hidden unless that status is
 * neither empty nor the not-connected text. The constructor checks the selected odometer type once
 * and shows the matching monitor's current status. Init subscribes one handler to updates from
 * both monitors, and Finish removes it, so calls should be paired. All status changes pass through
 * UpdateStatus.
 */
using Rabbit2.Services;
using Rabbit2.Services.Odometers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rabbit2.Resources;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitWheelMonitor : ContentView
    {
        /// <summary>
        /// Last status applied; a status equal to it causes no UI work, and since it starts null, a
        /// first null status leaves the view hidden.
        /// </summary>
        string lastStatus = null;

        public RabbitWheelMonitor()
        {
            InitializeComponent();
            // Hidden until a usable status arrives.
            IsVisible = false;
            
            if (OdometersService.Instance != null)
            {
                if (OdometersService.Instance.SelectedOdometer.Type == OdometerTypes.RabbitBox)
                {
                    var odoMon = OdometersService.Instance.OdometerViewRabbitBoxWheelMonitor;
                    
                    UpdateStatus(odoMon);
                }
                else if (OdometersService.Instance.SelectedOdometer.Type == OdometerTypes.RabbitTest)
                {
                    var odoMon = OdometersService.Instance.OdometerViewRabbitTestWheelMonitor;

                    UpdateStatus(odoMon);
                }
            }
        }

        public void Init()
        {
            if (OdometersService.Instance != null)
            {
                OdometersService.Instance.OdometerViewRabbitBoxWheelMonitor.OnDataUpdated += OdometerWheelMonitor_OnDataUpdated;
                OdometersService.Instance.OdometerViewRabbitTestWheelMonitor.OnDataUpdated += OdometerWheelMonitor_OnDataUpdated;
            }
        }

        public void Finish()
        {
            if (OdometersService.Instance != null)
            {
                OdometersService.Instance.OdometerViewRabbitBoxWheelMonitor.OnDataUpdated -= OdometerWheelMonitor_OnDataUpdated;
                OdometersService.Instance.OdometerViewRabbitTestWheelMonitor.OnDataUpdated -= OdometerWheelMonitor_OnDataUpdated;
            }
        }

        void OdometerWheelMonitor_OnDataUpdated(object sender, OdoDataUpdatedEventArgs e)
        {
            // Both monitors share this handler; the sender tells which one fired, and any other
            // sender is ignored.
            OdometerWheelMonitor odoMon = sender as OdometerWheelMonitor;
            if (odoMon != null) 
                UpdateStatus(odoMon);
        }

        void UpdateStatus(OdometerWheelMonitor odoMon)
        {
            if (lastStatus != odoMon.Status)
            {
                lastStatus = odoMon.Status;

                // The lambda reads Status again when it runs, so it may act on a newer value than
                // the one just stored.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Hiding leaves lblStatus unchanged, so the old text stays until a new status
                    // is shown.
                    if (string.IsNullOrEmpty(odoMon.Status) || odoMon.Status == Texts.NotConnected)
                        IsVisible = false;
                    else
                    {
                        lblStatus.Text = odoMon.Status;
                        IsVisible = true;
                    }
                });
            }
        }
    }
}
