/*
 * Shows a popup asking for one line of text, with a numeric keyboard if requested, under an
 * optional label and above cancel and OK buttons. The constructor sets the popup view directly, on
 * whatever thread builds the object, and registers the content template. Show opens the popup on
 * the main thread and focuses the entry. OK closes it and passes the entry's current text to the
 * callback, while cancel closes it without calling back.
 */
using Microsoft.AppCenter.Analytics;
using Syncfusion.XForms.PopupLayout;
using System;
using Xamarin.Forms;
using SoundService = Rabbit2.Services.SoundService;


namespace Rabbit2.Controls.Popups
{
    using Resources = Rabbit2.Resources.Texts;

    public class SfPrompt : SfPopupLayout
    {
        public delegate void OnSfPromptOk(string text);

        /// <summary>
        /// The entry is kept in a field so that Show can focus it and OK can read it; every run of
        /// the template makes a new one, as a view can have only one parent.
        /// </summary>
        Entry txtEntry;

        OnSfPromptOk _callback;

        public SfPrompt(string title, string fieldLabel, string fieldValue, bool isNumber, OnSfPromptOk callback)
        {
            Analytics.TrackEvent($"SfPrompt.constructor() - Start...");

            _callback = callback;

            // This first entry is replaced each time the template runs; it only keeps txtEntry
            // non-null before the content is built.
            txtEntry = new Entry();

            PopupView.ShowHeader = true;
            PopupView.HeaderTitle = title;
            PopupView.ShowFooter = false;
            PopupView.AutoSizeMode = AutoSizeMode.Height;

            DataTemplate tmplView = new DataTemplate(() =>
            {
                Label lblLabel = new Label();
                lblLabel.Text = fieldLabel;
                    lblLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                lblLabel.HorizontalTextAlignment = TextAlignment.Center;

                txtEntry = new Entry();
                txtEntry.FontSize = 35;
                txtEntry.WidthRequest = 190;
                if (isNumber) txtEntry.Keyboard = Keyboard.Numeric;
                txtEntry.TextColor = Color.Black;
                txtEntry.BackgroundColor = Color.LightGray;
                txtEntry.HorizontalTextAlignment = TextAlignment.Center;
                txtEntry.VerticalOptions = LayoutOptions.Center;
                txtEntry.Text = fieldValue;
                // Puts the cursor after any preset text; a null value gives position 0.
                txtEntry.CursorPosition = txtEntry.Text?.Length ?? 0;

                var popupStyle = (Style)Application.Current.Resources["btnStyle"];

                Button btnCancel = new Button() { Style = popupStyle, TextColor = Color.Red, Text = Resources.Cancel };
                Button btnOk = new Button() { Style = popupStyle, TextColor = Color.LightGreen, Text = "OK" };

                btnCancel.Clicked += BtnCancel_Clicked;
                btnOk.Clicked += BtnOk_Clicked;

                Grid grdButtons = new Grid();
                grdButtons.BackgroundColor = Color.White;
                grdButtons.Padding = new Thickness(10, 10, 10, 10);

                // y is the next free row: with a label the rows are label 0, entry 1 and buttons
                // 2; without one the entry takes row 0 and the buttons row 1.
                int y = 0;

                if (fieldLabel!=null)
                    grdButtons.Children.Add(lblLabel, 0, y++);

                grdButtons.Children.Add(txtEntry, 0, y++);
                grdButtons.Children.Add(btnCancel, 0, y);
                grdButtons.Children.Add(btnOk, 1, y++);

                // The span is set only when the label was added, matching the check above.
                if (fieldLabel != null)
                    Grid.SetColumnSpan(lblLabel, 2);
                Grid.SetColumnSpan(txtEntry, 2);

                return grdButtons;
            });

            PopupView.ContentTemplate = tmplView;

            Analytics.TrackEvent("SfPrompt().constructor - DONE!");
        }

        public void Show()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Show(false);
                // Focus follows Show in the same queued action and acts on whichever entry
                // txtEntry holds at that moment.
                txtEntry.Focus();
            });

        }

        private void BtnOk_Clicked(object sender, EventArgs e)
        {

            SoundService.Instance.Beep();
            IsOpen = false;
            // Reads the entry held in the field, which is the one built by the template's latest
            // run.
            _callback?.Invoke(txtEntry.Text);
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            // Cancel only closes the popup, so the caller gets no call at all when the user
            // cancels.
            IsOpen = false;
        }

    }
}
