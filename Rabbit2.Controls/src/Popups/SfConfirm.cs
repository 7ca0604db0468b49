/*
 * Shows a yes/no confirmation popup on the Syncfusion popup layout: a message spanning two columns
 * above a cancel button and an OK button. The constructor stores the caller's callback, builds the
 * content as a data template and posts the popup view settings to the main thread. Show then opens
 * the popup, also on the main thread. Either button beeps, closes the popup and passes true for OK
 * or false for cancel to the callback. Analytics events mark the start and end of construction.
 */
using Microsoft.AppCenter.Analytics;
using Syncfusion.XForms.PopupLayout;
using System;
using Xamarin.Forms;
using SoundService = Rabbit2.Services.SoundService;

namespace Rabbit2.Controls.Popups
{
    using Resources = Rabbit2.Resources.Texts;

    public class SfConfirm : SfPopupLayout
    {

        public delegate void OnSfConfirm(bool ok);

        private OnSfConfirm _callback;

        public SfConfirm(string Title, string Message, OnSfConfirm Callback, string OkText = "OK", string CancelText = null)
        {
            Analytics.TrackEvent($"SfConfirm.constructor('{Title}', '{Message}') - Start...");

            _callback = Callback;

            // A null cancel text falls back to the localised resource, which cannot be the
            // parameter's default because defaults must be compile-time constants.
            if (CancelText == null) CancelText = Resources.Cancel;

            // Each run of the template makes fresh views, but the buttons hook this instance's
            // handlers, so any copy shown reports to the same callback.
            DataTemplate tmplView = new DataTemplate(() =>
            {
                Label txtMessage = new Label();
                txtMessage.Text = Message;
                txtMessage.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                txtMessage.HorizontalTextAlignment = TextAlignment.Center;

                var popupStyle = (Style)Application.Current.Resources["btnStyle"];

                Button btnCancel = new Button() { Style = popupStyle, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)), TextColor = Color.Red, Text = CancelText };
                Button btnOk = new Button() { Style = popupStyle, TextColor = Color.LightGreen, Text = OkText };

                btnCancel.Clicked += BtnCancel_Clicked;
                btnOk.Clicked += BtnOk_Clicked;

                Grid grdButtons = new Grid();
                grdButtons.BackgroundColor = Color.White;
                grdButtons.Padding = new Thickness(10, 10, 10, 10);
                grdButtons.Children.Add(txtMessage, 0, 0);
                grdButtons.Children.Add(btnCancel, 0, 1);
                grdButtons.Children.Add(btnOk, 1, 1);
                // The OK button at column 1 creates the second column; spanning both lets the
                // message centre across the full width.
                Grid.SetColumnSpan(txtMessage, 2);
                return grdButtons;
            });

            // The settings are queued rather than applied at once; Show also queues its work, so
            // when both are posted in that order the popup is configured before it opens.
            Device.BeginInvokeOnMainThread(() =>
            {
                PopupView.ShowHeader = true;
                PopupView.HeaderTitle = Title;
                PopupView.ShowFooter = false;
                PopupView.AutoSizeMode = AutoSizeMode.Height;
                PopupView.ContentTemplate = tmplView;
                Analytics.TrackEvent("SfConfirm().constructor - DONE!");
            });
        }

        public void Show()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Show(false);
            });
        }

        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            // Closing comes before the callback in the same queued action, so the popup is already
            // shut when the caller reacts.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsOpen = false;
                _callback?.Invoke(true);
            });
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsOpen = false;
                _callback?.Invoke(false);
            });
        }
    }
}
