/*
 * Shows a one-button notice titled with the localised start-time text: a label with the start-time
 * message above an OK button that beeps and closes the popup. The constructor keeps the
 * RabbitTopBar it is given, sets up the popup view directly and registers the content template.
 * ShowAlert opens the popup at fixed coordinates.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rabbit2.Services;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;


namespace Rabbit2.Controls.Popups
{
    using Resources = Rabbit2.Resources.Texts;

    public class SfStartTimeAlert : SfPopupLayout
    {

        RabbitTopBar  rabbitTopBar;

        public SfStartTimeAlert(RabbitTopBar rabbitTopBar)
        {
            Analytics.TrackEvent($"SfStartTimeAlert.constructor() - Start...");
            this.rabbitTopBar = rabbitTopBar;

            PopupView.AnimationMode = AnimationMode.SlideOnLeft;
            PopupView.ShowHeader = true;
            PopupView.HeaderTitle = Resources.StartTime;
            PopupView.ShowFooter = false;
            PopupView.AutoSizeMode = AutoSizeMode.Height;


            DataTemplate tmplView = new DataTemplate(() =>
            {
                Label lblStatus = new Label();
                lblStatus.Text = Resources.StartTimeAlert;
                lblStatus.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                lblStatus.HorizontalTextAlignment = TextAlignment.Center;
                lblStatus.TextColor = Color.Black;

                var popupStyle = (Style)Application.Current.Resources["btnStyle"];
 
                Button btnOk = new Button() { Style = popupStyle, TextColor = Color.LightGreen, Text = "OK" };

                btnOk.Clicked += BtnOk_Clicked;

                Grid grdButtons = new Grid();
                grdButtons.BackgroundColor = Color.White;
                grdButtons.Padding = new Thickness(10, 10, 10, 10);
                grdButtons.Children.Add(lblStatus, 0, 0);
                // Only column 0 is used, so the OK button sits below the label in a single column.
                grdButtons.Children.Add(btnOk, 0, 1);
            
                return grdButtons;
            });

            PopupView.ContentTemplate = tmplView;

            Analytics.TrackEvent("SfStartTimeAlert().constructor - DONE!");
        }

        public void ShowAlert() 
        {
            try
            {
                // Opens at the given coordinates instead of centred; any exception is swallowed,
                // so the caller never learns of a failed show.
                this.Show(50, 50);
            }
            catch { }
        }


        // ***** Events *****

        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            // OK only closes the popup; no result is reported to anyone.
            IsOpen = false;
        }
    }
}
