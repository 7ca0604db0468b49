using Crono.Db;
using System;

using System.Threading.Tasks;
using Rabbit2.Services;
using Rabbit2.Services.Models;
using Rabbit2.Controls.Helpers;
using Rabbit2.Services.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    /// <summary>
    /// Shows an alert when the GPS position is inside a nearby PC
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalvaLioPcAlert : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TalvaLioPcAlert()
        {
            InitializeComponent();

            // hide initial alerts
            layoutPcs.IsVisible = false;
            pcsBgAlert.IsVisible = false;

            // The handler is attached at construction and runs on every GPS update until Dispose
            // removes it.
            GpsService.Instance.PositonChanged += Gps_PositonChanged;
        }

        /// <summary>
        /// Detaches the GPS handler so the service no longer keeps this alert alive.
        /// </summary>
        public void Dispose()
        {
            GpsService.Instance.PositonChanged -= Gps_PositonChanged;
        }

        /// <summary>
        /// Manage events thrown by Gps
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Gps_PositonChanged(object sender, GpsPositon e)
        {
            PcsAlerts(e);
        }

        /// <summary>
        /// Manage alert for PCs near location
        /// </summary>
        /// <param name="gpsPosition"></param>
        private void PcsAlerts(GpsPositon gpsPosition)
        {
            // Nothing happens until the database exists and a position has arrived.
            if(TalvaLioCronoService.CronoDb == null || gpsPosition == null)
            {
                return;
            }

            // The near-PC lookup runs off the UI thread so GPS updates don't block the UI.
            Task.Run(() =>
            {
                // find a pc near gps position
                try
                {
                    // Asks for at most one PC, and only the first result is used.
                    var nearPCs = TalvaLioCronoService.CronoDb.GetNearPcs(gpsPosition, 1);

                    // View properties may only be changed on the main thread, so the result is
                    // applied there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // With no PC nearby, both the banner and the background are hidden.
                            if (nearPCs.Count == 0)
                            {
                                layoutPcs.IsVisible = false;
                                pcsBgAlert.IsVisible = false;
                            }
                            else
                            {


                                var nearPc = nearPCs[0];

                                // A PC that is near but not inside also hides the alert.
                                if (nearPc.IsInside)
                                {
                                    pcsText.Text = nearPc.Name;


                                    layoutPcs.IsVisible = true;
                                    pcsBgAlert.IsVisible = true;
                                    // Fades the banner out and back in, then restores full opacity
                                    // so it stays visible.
                                    Animations.FadeOutIn(layoutPcs, 500, 100, (s, e) =>
                                    {
                                        layoutPcs.Opacity = 1;
                                    });


                                }
                                else
                                {
                                    layoutPcs.IsVisible = false;
                                    pcsBgAlert.IsVisible = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // UI errors are logged and the alert keeps its last state.
                            ErrorLogger.TrackError(new Exception("ERROR ShowNearPcs!", ex));
                        }
                    });

                }
                catch (Exception ex)
                {
                    // A failed lookup is logged and leaves the alert unchanged.
                    ErrorLogger.TrackError(new Exception("ERROR GetNearPcs!", ex));
                }
            });


        }


    }
}
