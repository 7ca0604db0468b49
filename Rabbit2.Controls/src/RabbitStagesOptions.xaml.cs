/*
 * Options panel for a stage. It raises its own events when the user taps the stage, send,
 * stages-manager, cloud, logs and references items, and most taps play a beep first; the
 * start-time entry and copy-time switch are also passed out as events. The go-to-nav switch reads
 * and writes AppSettings directly. Margins and font size change with the allocated width. The
 * start-time text is filled from the bound stage, and GetStartTime turns it back into a date and
 * time.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rabbit2.Services;
using Rabbit2.Services.Models;
using Rabbit2.Controls.Helpers;
using Rabbit2.Resources;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitStagesOptions : ContentView
    {
        public delegate void OnTapped();
        public event OnTapped OnStageTappedEvent;
        public event OnTapped OnSend2NavTappedEvent;
        public event OnTapped OnStagesManagerTappedEvent;
        public event OnTapped OnRabbitCloudTappedEvent;

        public delegate void OnTextChanged(string newText);
        public event OnTextChanged StartTimeUnfocused;

        public delegate void OnToggled(bool toggled);
        public event OnToggled CopyTimeToggled;

        public event OnTapped OnLogsTappedEvent;

        public event OnTapped OnReferencesTappedEvent;


        /// <summary>
        /// Last allocated size, so layout is only redone when the size actually changes.
        /// </summary>
        double width;
        double height;

        public RabbitStagesOptions()
        {
            InitializeComponent();

            swtGoToNavAfterSend.IsToggled = AppSettings.GoToNavAfterSend;
            // The initial value is set before the handler is attached, so loading the setting does
            // not write it straight back.
            swtGoToNavAfterSend.Toggled += (s, e) => AppSettings.GoToNavAfterSend = swtGoToNavAfterSend.IsToggled;

            // Read once at construction, so changing SaveLogs later does not show or hide the
            // button.
            btnLogs.IsVisible = AppSettings.SaveLogs;

            if (Device.RuntimePlatform == Device.iOS)
                txtStartTime.Margin = new Thickness(-5, -10, 0, 0);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                // The size is not cached while the entry is missing, so a later allocation of the
                // same size still applies the layout.
                if (txtStartTime == null) return;

                this.width = width;
                this.height = height;

                // Narrow layouts under 400 units get a smaller font and half the horizontal
                // margins.
                if (width < 400)
                {
                    txtStartTime.FontSize = 20;
                    layoutStartTime.Margin = new Thickness(10, 0);
                    lblSend2Nav.Margin = new Thickness(10, 5);
                    lblStagesManager.Margin = new Thickness(10, 5);
                }
                else
                {
                    txtStartTime.FontSize = 25;
                    layoutStartTime.Margin = new Thickness(20, 0);
                    lblSend2Nav.Margin = new Thickness(20, 5);
                    lblStagesManager.Margin = new Thickness(20, 5);
                }
            }

        }

        public void Stage_Tapped(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            OnStageTappedEvent?.Invoke();
        }

        public void Send2Nav_Tapped(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            
            OnSend2NavTappedEvent?.Invoke();
        }

        public void StagesManager_Tapped(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            OnStagesManagerTappedEvent?.Invoke();
        }

        public void RabbitCloud_Tapped(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            OnRabbitCloudTappedEvent?.Invoke();
        }

        public void StartTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            EntryValidators.FormatValidateTime((Entry)sender, e, 11);
        }

        public void StartTime_Unfocused(object sender, FocusEventArgs e)
        {
            var txt = (Entry)sender;

            StartTimeUnfocused?.Invoke(txt.Text);
        }

        public void CopyTime_Toggled(object sender, ToggledEventArgs e)
        {
            CopyTimeToggled?.Invoke(e.Value);
        }


        public void Logs_Tapped(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            OnLogsTappedEvent?.Invoke();
        }

        public void References_Tapped(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            OnReferencesTappedEvent?.Invoke();
        }

        /// <summary>
        /// Returns false with startTime set to today's midnight when the text does not parse as a
        /// TimeSpan.
        /// </summary>
        public bool GetStartTime(out DateTime startTime)
        {
            var now = DateTimeService.Now;
            startTime = now.Date;

            try
            {

                TimeSpan time;

                if (TimeSpan.TryParse(txtStartTime.Text, out time))
                {
                    now = DateTimeService.Now;
                    startTime = now.Date.Add(time);

                    // A time more than 12 hours before the current time of day is taken as
                    // tomorrow. At 23:00, "01:00" gives -22h, so the result is 01:00 tomorrow. At
                    // 15:00, "10:00" gives -5h and stays today. A zero time always stays today at
                    // midnight.
                    if (time != TimeSpan.Zero)
                        if (time - DateTimeService.Now.TimeOfDay < new TimeSpan(-12, 0, 0))
                        {
                            now = DateTimeService.Now;
                            startTime = now.Date.AddDays(1).Add(time);
                        }


                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context must be a non-null Stage<SubStageEditorModel>; any other type
            // fails the cast.
            var stage = (Stage<SubStageEditorModel>)BindingContext;

            txtStartTime.Text = stage.StartTime.ToString("HH:mm:ss");

            // Hundredths are shown only when there are milliseconds, so 12:30:05.250 becomes
            // "12:30:05.25".
            if (stage.StartTime.Millisecond != 0)
                txtStartTime.Text = stage.StartTime.ToString("HH:mm:ss.ff");
        }
    }
}
