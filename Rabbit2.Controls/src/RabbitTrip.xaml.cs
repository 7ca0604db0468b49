/*
 * Shows one trip's odometer, current speed and average speed on a gauge, with a radar-speed alert
 * and an odometer reset button. SetOdoTrip attaches an OdoTrip and subscribes to its
 * PropertyChanged events. Those events only recompute cached strings and the radar flag, and
 * nothing reaches the labels or needles until a caller invokes UpdateUI. OnSizeAllocated re-places
 * the overlay layouts relative to the gauge whenever the size changes. RemoveBindings undoes what
 * SetOdoTrip attached, so it must come after it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rabbit2.Services.OdoTrips;
using Rabbit2.Resources;
using Rabbit2.Services;
using Rabbit2.Controls.Popups;
using System.ComponentModel;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitTrip : ContentView
    {
        /// <summary>
        /// Raised by OnSpeedTapped with no arguments, so subscribers only learn that the speed area
        /// was tapped.
        /// </summary>
        public delegate void OnTapped();
        public event OnTapped SpeedTapped;

        /// <summary>
        /// Last allocated size, starting at 0, so the layout rebuild runs only when the size really
        /// changes.
        /// </summary>
        double width;
        double height;

        /// <summary>
        /// The trip being shown. It is null until SetOdoTrip, and UpdateUI, RemoveBindings and
        /// OnResetTapped use it without a null check, so they need SetOdoTrip first.
        /// </summary>
        private OdoTrip _OdoTrip;

        /// <summary>
        /// Optional lap. When set, odometer taps open its dialog instead of the trip's, and
        /// RemoveBindings disposes it, so this view owns it once passed in.
        /// </summary>
        private RabbitLap _rabbitLap;

        /// <summary>
        /// Cached display values written by UpdateOdometer, UpdateSpeed and UpdateAverage and
        /// copied to the controls by UpdateUI.
        /// </summary>
        private string strAverage;
        private string strSpeed;
        private string strKm;
        private bool showRadarAlert;

        public RabbitTrip()
        {
            InitializeComponent();
            // In pilot mode the reset button is hidden, and OnOdometerTapped also ignores taps.
            layoutReset.IsVisible = !AppSettings.IsConnectedAsPilot;
            
            // UpdateUI clamps both needles to this same EndValue.
            speedScale.EndValue = AppSettings.MaxGaugeSpeed;

            layoutRadar.IsVisible = false;
        }

        public void HideAverage()
        {
            layoutAverage.IsVisible = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The same size can be allocated repeatedly, and this check keeps the children from
            // being removed and re-added on every pass.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if(mainLayout != null)
                {
                    // Font sizes below come from gauge1's size when this posted work runs, not
                    // from the width and height passed in.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Font size
                        lblSpeed.FontSize = Math.Min(gauge1.Width, gauge1.Height) * 0.15;
                        // For a gauge of 400 by 300 the smaller side is 300, giving speed and
                        // average fonts of 45 and an odometer font of 48.
                        lblAverage.FontSize = Math.Min(gauge1.Width, gauge1.Height) * 0.15;
                        lblOdometer.FontSize = Math.Min(gauge1.Width, gauge1.Height) * 0.16;

                        // remove elements
                        mainLayout.Children.Remove(layoutReset);
                        // Each layout is removed and re-added so it holds only the new
                        // constraints.
                        mainLayout.Children.Remove(layoutOdometer);
                        mainLayout.Children.Remove(layoutAverage);
                        mainLayout.Children.Remove(layoutRadar);
                        mainLayout.Children.Remove(layoutSpeed);

                        // speed layout constraints
                        mainLayout.Children.Add(layoutSpeed,
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                // The speed box is 0.4 of the gauge's smaller side wide and ends
                                // at the gauge's centre. For 400 by 300 it spans 80 to 200, where
                                // the average box (x = 200) begins.
                                return view.Width / 2 - Math.Min(view.Width, view.Height) * 0.4;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                // The box height is 1.3 times the font, and subtracting it from
                                // the centre line puts the box just above the centre. A 45 font
                                // gives height 58.5 and y 91.5.
                                return view.Height / 2 - lblSpeed.FontSize * 1.3;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                return Math.Min(view.Width, view.Height) * 0.4;
                            }),
                            Constraint.Constant(lblSpeed.FontSize * 1.3));

                        // average layout constraints
                        mainLayout.Children.Add(layoutAverage,
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                return view.Width / 2;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                return view.Height / 2 - lblAverage.FontSize * 1.3;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                return Math.Min(view.Width, view.Height) * 0.4;
                            }),
                            Constraint.Constant(lblAverage.FontSize * 1.3));

                        // radar layout constraints
                        mainLayout.Children.Add(layoutRadar,
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                // The radar box gets only x and y: 30 units right of centre, at
                                // the same top as the speed box.
                                return view.Width / 2 + 30;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                return view.Height / 2 - lblSpeed.FontSize * 1.3;
                            }));

                        // odometer layout constraints
                        mainLayout.Children.Add(layoutOdometer,
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                // The odometer box is four font sizes wide and centred
                                // horizontally. With a 48 font it is 192 wide at x 104.
                                return view.Width / 2 - lblOdometer.FontSize * 4/ 2;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                // The top sits 0.39 font sizes below the centre line, for example
                                // 150 + 18.72 = 168.72.
                                return view.Height / 2 + (lblOdometer.FontSize * 1.3) * 0.3;
                            }),
                            Constraint.RelativeToView(gauge1, (parent, view) =>
                            {
                                return lblOdometer.FontSize * 4;
                            }),
                            Constraint.Constant(lblOdometer.FontSize * 1.3)
                        );

                        // reset button layout constraints
                        mainLayout.Children.Add(layoutReset,
                            Constraint.RelativeToView(layoutOdometer, (parent, view) =>
                            {
                                // The 40 by 40 reset button is tied to the odometer box, not the
                                // gauge. Its right edge meets the odometer's right edge. For the
                                // example odometer x is 256, and y is 168.72 + 31.2 - 50 = 149.92,
                                // so it sits above the odometer's middle.
                                return view.X + view.Width - 40;
                            }),
                            Constraint.RelativeToView(layoutOdometer, (parent, view) =>
                            {
                                return view.Y + (view.Height / 2) - (50);
                            }),
                            Constraint.Constant(40),
                            Constraint.Constant(40)
                        );
                    });
                }
            }
        }
        
        public void SetOdometerColor(Color color)
        {
            lblOdometer.TextColor = color;
        }

        public void SetOdoTrip(OdoTrip odoTrip, RabbitLap rabbitLap = null)
        {
            _OdoTrip = odoTrip;
            _rabbitLap = rabbitLap;
            // Initial strings are computed before subscribing, so the first UpdateUI already has
            // values even if no property changes.
            UpdateOdometer();
            UpdateSpeed();
            UpdateAverage();
            _OdoTrip.PropertyChanged += OdoTrip_PropertyChanged;
            // The GPS service is subscribed only if its instance exists now. RemoveBindings
            // repeats the same check when unsubscribing.
            if (AutoAdjustByGpsService.Instance != null)
            {
                AutoAdjustByGpsService.Instance.OdometerCorrectionHappened += AutoAdjustByGpsService_OdometerCorrectionHappened;
            }
        }

        public void RemoveBindings()
        {
            if (_rabbitLap != null)
                _rabbitLap.Dispose();
            _OdoTrip.PropertyChanged -= OdoTrip_PropertyChanged;
            if (AutoAdjustByGpsService.Instance != null)
            {
                AutoAdjustByGpsService.Instance.OdometerCorrectionHappened -= AutoAdjustByGpsService_OdometerCorrectionHappened;
            }
        }

        private void OdoTrip_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as plain strings, and any other property change is
            // ignored.
            if (e.PropertyName == "Km")
            {
                UpdateOdometer();
            }
            else if (e.PropertyName == "Speed")
            {
                UpdateSpeed();
            }
            else if (e.PropertyName == "Average")
            {
                UpdateAverage();
            }
        }
        
        private void UpdateOdometer()
        {
            // With Work10m the odometer shows two decimals, otherwise three, for example 12.3456
            // becomes "12.35" or "12.346".
            strKm = _OdoTrip.Km.ToString(AppSettings.Work10m ? "f2" : "f3");
        }

        public void UpdateUI()
        {
            // Each control is written only when its cached value differs from what it shows.
            if (lblOdometer.Text != strKm)
            {
                lblOdometer.Text = strKm;
            }

            if (lblSpeed.Text != strSpeed)
            {
                lblSpeed.Text = strSpeed;
                try
                {
                    // maximum gauge value needle reached
                    var speedValue = Convert.ToDouble(_OdoTrip.Speed);
                    // Clamps into 0 to EndValue. With EndValue 180, a speed of 200 shows as 180
                    // and -3 shows as 0. If the conversion throws, the needle keeps its previous
                    // value.
                    if (speedValue > speedScale.EndValue) speedValue = speedScale.EndValue;
                    else if (speedValue < 0) speedValue = 0;
                    needleSpeed.Value = speedValue;
                }
                catch { }
            }

            // showRadarAlert is set by UpdateSpeed, so the alert changes only after a Speed change
            // or a reset.
            if (layoutRadar.IsVisible != showRadarAlert)
            {
                layoutRadar.IsVisible = showRadarAlert;
            }

            if (lblAverage.Text != strAverage)
            {
                lblAverage.Text = strAverage;
                try
                {
                    // maximum gauge value needle reached
                    var averageValue = Convert.ToDouble(_OdoTrip.Average);
                    if (averageValue > speedScale.EndValue) averageValue = speedScale.EndValue;
                    else if (averageValue < 0) averageValue = 0;
                    needleAverage.Value = averageValue;
                }
                catch { }
            }
        }

        private void UpdateSpeed()
        {
            // Speed is in km/h: SPEED_MTS_MIN turns it into metres per minute, e.g. 60 becomes
            // 1000.0. The needle still uses km/h.
            if (AppSettings.Units == "mts/min")
            {
                strSpeed = (_OdoTrip.Speed * AppSettings.SPEED_MTS_MIN).ToString("f1");
            }
            else
            {
                strSpeed = _OdoTrip.Speed.ToString("f1");
            }

            // The fixed radar setting is the default, and the stage navigator's radar speed
            // overrides it when a navigator is present.
            int radar = AppSettings.FixedRadar;
            if(StageNavigationService.Instance != null && StageNavigationService.Instance.StageNavigator != null)
            {
                radar = StageNavigationService.Instance.StageNavigator.GetRadarSpeed();
            }
            ctrRadar.SpeedValue = radar.ToString();
            // The alert needs speed at or above a positive limit. With radar 50 a speed of 50.0
            // shows it, and a radar value of 0 never does.
            showRadarAlert = _OdoTrip.Speed >= radar && radar > 0;
        }
        private void UpdateAverage()
        {
            // Uses the same unit conversion as UpdateSpeed, so speed and average always share
            // units.
            if (AppSettings.Units == "mts/min")
            {
                strAverage = (_OdoTrip.Average * AppSettings.SPEED_MTS_MIN).ToString("f1");
            }
            else
            {
                strAverage = _OdoTrip.Average.ToString("f1");
            }
        }

        public void OnResetTapped(object sender, EventArgs args)
        {
            SoundService.Instance.Beep();
            // With confirmation on, the reset runs only inside the callback and only when ok is
            // true. The labels still wait for the next UpdateUI.
            if (AppSettings.ConfirmOdoReset == true)
            {
                var cfg = new SfConfirm(Texts.AreYouSure, Texts.SetOdometerToZero, (bool ok) => 
                {
                    if (ok)
                    {
                        _OdoTrip.Reset();
                        UpdateOdometer();
                        UpdateSpeed();
                        UpdateAverage();
                    }
                }, "OK", null);
                // The confirmation popup is shown through the main thread.
                Device.BeginInvokeOnMainThread(() => 
                {
                    cfg.Show();
                });
            }
            else
            {
                _OdoTrip.Reset();
                UpdateOdometer();
                UpdateSpeed();
                UpdateAverage();
            }
        }

        public void OnOdometerTapped(object sender, EventArgs args)
        {
            // The check comes before the beep, so taps in pilot mode make no sound.
            if (AppSettings.IsConnectedAsPilot)
            {
                return;
            }
            SoundService.Instance.Beep();
            // A lap dialog takes priority over the trip's own dialog.
            if (_rabbitLap != null)
            {
                _rabbitLap.OpenLapDialog();
            }
            else if (_OdoTrip != null)
            {
                _OdoTrip.OpenLapDialog();
            }
        }

        public void OnSpeedTapped(object sender, EventArgs args)
        {
            // With no subscriber, the tap does nothing.
            SpeedTapped?.Invoke();
        }

        void AutoAdjustByGpsService_OdometerCorrectionHappened(object sender, decimal e)
        {
        }
    }
}
