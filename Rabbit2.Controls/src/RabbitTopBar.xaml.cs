/*
 * A top bar that shows a chronometer, a clock and a connection alert, and passes taps on its parts
 * to the host through parameterless events. TimeChangedEvent is meant to be attached to a time
 * source. On the main thread, it reads the chronometer from the regularity data when connected as
 * pilot, or otherwise from the stage navigator, and then updates the clock. Each clock update also
 * checks the odometer connection to show or hide the alert. Font sizes depend on the allocated
 * width and on whether ShowMore has revealed the More button.
 */
using Rabbit2.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitTopBar : ContentView
    {
        public delegate void OnTapped();

        public event OnTapped OnHomeEvent;
        public event OnTapped OnCronoEvent;
        public event OnTapped OnClockEvent;
        public event OnTapped OnMoreEvent;
        public event OnTapped OnAlertEvent;

        /// <summary>
        /// The last allocated size. It lets font sizes be recomputed only when the size really
        /// changes, and ShowMore reads the width later.
        /// </summary>
        double width;
        double height;

        public RabbitTopBar()
        {
            InitializeComponent();
            // The More button starts hidden. ShowMore is the only code here that shows it.
            btnMore.IsVisible = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Narrow bars use smaller fonts, and smaller still when the More button takes
                // room. For example, width 360 gives 18 with More visible and 20 without it, while
                // 400 or wider always gives 23.
                if (width < 400)
                {
                    if (btnMore.IsVisible)
                     {
                        lblCrono.FontSize = 18; 
                        lblClock.FontSize = 18; 
                        lblAlert.FontSize = 18;
                    }
                    else
                    {
                        lblCrono.FontSize = 20;
                        lblClock.FontSize = 20;
                        lblAlert.FontSize = 20;
                    }
                }
                else
                {
                    lblCrono.FontSize = 23;
                    lblClock.FontSize = 23;
                    lblAlert.FontSize = 23;
                }
            }
        }


        public void TimeChangedEvent(object sender, DateTime e)
        {
            // Label updates are marshalled to the main thread because the tick may arrive on
            // another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (AppSettings.IsConnectedAsPilot) //as pilot
                {
                    var navigationstage = StageNavigationService.Instance;
                    if ((navigationstage != null) && (navigationstage.RegularityData != null))
                    {
                        SetCrono(navigationstage.RegularityData.Chronometer);
                    }
                    SetClock(DateTimeService.PilotTime);
                }
                else //as CC
                {
                    var navigationstage = StageNavigationService.Instance;
                    if ((navigationstage != null) && (navigationstage.StageNavigator != null))
                    {
                        SetCrono(navigationstage.StageNavigator.Chronometer());
                    }
                    // In CC mode the clock shows the time of day of the received DateTime, while a
                    // pilot sees DateTimeService.PilotTime.
                    SetClock(e.TimeOfDay);
                }
            });
        }

        public void OnHomeTapped(object sender, EventArgs args)
        {
            OnHomeEvent?.Invoke();
        }

        public void OnCronoTapped(object sender, EventArgs args)
        {
            OnCronoEvent?.Invoke();
        }

        public void OnClockTapped(object sender, EventArgs args)
        {
            OnClockEvent?.Invoke();
        }

        public void OnMoreTapped(object sender, EventArgs args)
        {
            SoundService.Instance.Beep();
            OnMoreEvent?.Invoke();
        }


        public void OnAlertTapped(object sender, EventArgs args)
        {
            OnAlertEvent?.Invoke();
        }


        public void SetCrono(TimeSpan time)
        {
            // The escaped pattern gives hours, minutes, seconds and tenths, such as "01:02:03.4".
            string pattern = @"hh\:mm\:ss\.f";
            var tiempo = time.ToString(pattern);

            // A pilot sees whole seconds only, so "01:02:03.4" is cut to "01:02:03".
            if (AppSettings.IsConnectedAsPilot && tiempo.Length > 8)
                tiempo = tiempo.Substring(0, 8); // 8 chars for hh:mm:ss

            try
            {
                // The format pattern drops the sign, so a "-" is added for negative spans. For
                // example, minus 5.2 seconds shows "-00:00:05.2".
                lblCrono.Text = (time < TimeSpan.Zero ? "-" : "") + tiempo;
            }
            catch (Exception)
            {
            }
        }

        public void SetClock(TimeSpan time)
        {
            try
            {
                lblClock.Text = time.ToString(@"hh\:mm\:ss");
            }
            catch (Exception)
            {
            }

            try
            {
                // This counts as disconnected only when the service exists and reports no
                // connection. A null service hides the alert like a connected one.
                bool isDisconnected = (OdometersService.Instance != null && OdometersService.Instance.IsConnected == false);
                if (isDisconnected)
                {
                    if (!layoutAlert.IsVisible)
                    {
                        layoutAlert.IsVisible = true;
                    }
                    lblAlert.Text = OdometersService.Instance.IsConnectedMessage;
                        
                    // The warning sound is requested on every clock update for as long as the
                    // connection is down.
                    SoundService.Instance?.ConnectionAlertWarning();
                }
                else if (isDisconnected == false && layoutAlert.IsVisible)
                {
                    layoutAlert.IsVisible = false;
                    lblAlert.Text = "OK";
                }
                
            }
            catch (Exception)
            {
            }
        }


        public void ShowMore()
        {
            btnMore.IsVisible = true;
            // The stored width is still 0 before the first size allocation, so calling this early
            // also selects 18.
            if (this.width < 400)
            {
                lblCrono.FontSize = 18;
                lblClock.FontSize = 18;
                lblAlert.FontSize = 18;
            }
        }
    }
}
