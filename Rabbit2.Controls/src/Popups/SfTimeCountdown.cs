/*
 * Popup that slides in from the bottom, where the user types a countdown time and confirms it into
 * AppSettings.TimeCountdown. The constructor builds a template around one Entry, and every
 * keystroke runs EntryValidators.FormatValidateTime on it. OK or Enter stores the parsed time, or
 * clears the setting when the entry is blank. Cancel closes without touching the setting. Show()
 * opens the popup with the entry focused.
 */
using System;
using Rabbit2.Controls.Helpers;
using Rabbit2.Resources;
using Rabbit2.Services;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace Rabbit2.Controls.Popups
{
    public class SfTimeCountdown : SfPopupLayout
    {
        /// <summary>
        /// Created once in the constructor and configured inside the template; the template, Show
        /// and the button handlers all use this same instance.
        /// </summary>
        Entry txtTime;

        public SfTimeCountdown()
        {
            Analytics.TrackEvent("SfTimeCountdown.constructor() - Start...");

            this.PopupView.AnimationMode = AnimationMode.SlideOnBottom;
            this.PopupView.ShowHeader = true;
            this.PopupView.HeaderTitle = Texts.TimeCountdown;
            this.PopupView.ShowFooter = false;

            txtTime = new Entry();

            var contentTemplate = new DataTemplate(() =>
            {
                txtTime.FontSize = 35;
                txtTime.WidthRequest = 190;
                txtTime.Keyboard = Keyboard.Numeric;
                // Starts as "00:" with the cursor at the end, so typed digits fill minutes and
                // then seconds: typing 5, 3, 0, 0 gives "00:53:00".
                txtTime.Text = "00:";
                txtTime.TextColor = Color.Black;
                txtTime.BackgroundColor = Color.LightGray;
                txtTime.HorizontalTextAlignment = TextAlignment.Center;
                txtTime.VerticalOptions = LayoutOptions.Center;
                txtTime.TextChanged += TimeEntry_TextChanged;
                txtTime.Completed += TimeEntry_Completed;
                txtTime.CursorPosition = txtTime.Text.Length;

                var btnStyle = (Style)Application.Current.Resources["btnStyle"];
                var btnCancel = new Button
                {
                    Style = btnStyle,
                    TextColor = Color.Red,
                    Text = Texts.Cancel,
                };
                var btnOk = new Button
                {
                    Style = btnStyle,
                    TextColor = Color.LightGreen,
                    Text = "OK",
                };
                btnCancel.Clicked += BtnCancel_Clicked;
                btnOk.Clicked += BtnOk_Clicked;

                var stackPopup = new Grid
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10),
                    Children =
                    {
                        { txtTime, 0, 0 },
                        { btnCancel, 0, 1 },
                        { btnOk, 1, 1 },
                    },
                };

                Grid.SetColumnSpan(txtTime, 2);

                return stackPopup;
            });

            this.PopupView.ContentTemplate = contentTemplate;

            Analytics.TrackEvent("SfTimeCountdown().constructor - DONE!");
        }

        public void Show()
        {
            // Both steps run on the main thread, in this order, so the entry is focused after the
            // popup has been shown.
            Device.BeginInvokeOnMainThread(() =>
            {
                Show(false);
                txtTime.Focus();
            });
        }

        private void TimeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Using 11 instead of the default 8 leaves room for a fraction after the '.' inserted
            // at position nine, as in "12:34:56.78".
            EntryValidators.FormatValidateTime((Entry)sender, e, 11);
        }

        private void TimeEntry_Completed(object sender, EventArgs e)
        {
            // Enter acts exactly like OK; the handler reads neither sender nor args, so passing
            // nulls is fine.
            BtnOk_Clicked(null, null);
        }

        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            // Blank text clears the countdown by storing null and closes the popup.
            if (string.IsNullOrEmpty(txtTime.Text.Trim()))
            {
                txtTime.Unfocus();
                this.IsOpen = false;
                AppSettings.TimeCountdown = null;
            }
            else if ((TimeSpan.TryParse(txtTime.Text, out TimeSpan ts)))
            {
                txtTime.Unfocus();
                this.IsOpen = false;
                // Stored as total seconds, e.g. "00:53:00" gives 3180.
                AppSettings.TimeCountdown = ts.TotalSeconds;
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            this.IsOpen = false;
        }
    }
}
