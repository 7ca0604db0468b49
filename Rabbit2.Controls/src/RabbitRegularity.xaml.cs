/*
 * Shows a regularity gauge: a needle for the time to ideal and three readouts for time to ideal or
 * chronometer, regressive distance, and substage or compass. SetRegularityData subscribes to the
 * data object and the GPS service, and the change handlers only rewrite the cached string and
 * double fields. Nothing in this class calls UpdateUI; something must call it to copy those fields
 * onto the labels and needle, and it recolours them through the Bind*Extras methods. Tap handlers
 * flip AppSettings flags and recompute the affected cache. SetRegularityData must run before any
 * handler or UpdateUI, and RemoveBindings undoes its subscriptions.
 */
using Rabbit2.Resources;
using Rabbit2.Services;
using Rabbit2.Services.StageNavigation;
using SkiaSharp.Views.Forms;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitRegularity : ContentView {

        /// <summary>
        /// Last allocated size, kept so OnSizeAllocated rebuilds the layout only when the size
        /// really changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Stays null until SetRegularityData runs, and every handler and BindTimeToIdealExtras
        /// read it, so that call must come first.
        /// </summary>
        private RegularityData _RegularityData;
        /// <summary>
        /// strSubStage is the pending substage or compass text; strLastSubStage is what UpdateUI
        /// last rendered, so the span split runs only on a change.
        /// </summary>
        private string strSubStage;
        private string strLastSubStage;
        private string strSubStageTitle;
        /// <summary>
        /// Shared by three writers (time to ideal, tabla time, chronometer), so it holds whichever
        /// of them wrote last while the mode flag allowed it; the title field always changes
        /// together with it.
        /// </summary>
        private string timeToIdealText;
        private string timeToIdealTitle;
        /// <summary>
        /// Raw needle value, stored unclamped; UpdateUI clamps it to the scale before use.
        /// </summary>
        private double timeToIdealValue;
        private string strRegressive;
        private string strRegressiveTitle;
        /// <summary>
        /// Makes the first needle assignment happen even when the clamped value already equals the
        /// needle's current value.
        /// </summary>
        private bool forceCallUpdateUI;
        /// <summary>
        /// Colour-band caches (1 to 4) for the two Bind*Extras methods; the initial 0 matches no
        /// band, so the first call always sets a colour.
        /// </summary>
        private int lastRegressiveExtras;
        private int lastSubstageExtras;
        public RabbitRegularity() {
            InitializeComponent();
            // Gauge bands follow the same ±limit thresholds as BindTimeToIdealExtras: with a limit
            // of 1, red ends at -1, yellow spans -1 to 1 and green starts at 1.
            this.rangeYellow.RangeStart = (double)(-AppSettings.TimeDelayedOrAdvancedLimit);
            this.rangeYellow.Value = (double)AppSettings.TimeDelayedOrAdvancedLimit;
            this.rangeRed.Value = (double)(-AppSettings.TimeDelayedOrAdvancedLimit);
            this.rangeGreen.RangeStart = (double)AppSettings.TimeDelayedOrAdvancedLimit;
            // A single tap on each readout toggles what it shows.
            lblTimeToIdeal.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTimeToIdealTapped), NumberOfTapsRequired = 1 });
            lblRegressive.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnRegressiveTapped), NumberOfTapsRequired = 1 });
            lblSubStage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnSubStageTapped), NumberOfTapsRequired = 1 });
            forceCallUpdateUI = true;
        }
        /// <summary>
        /// Font sizes scale from the smaller side of gauge1's current size: on a 300×400 gauge the
        /// hint labels get 24, time to ideal and substage 42, and regressive 30.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            if (width != this.width || height != this.height) {
                this.width = width;
                this.height = height;
                if (mainLayout != null) {
                    lblGoFast.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.08;
                    lblSlowDown.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.08;
                    lblTimeToIdeal.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.14;
                    lblRegressive.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.10;
                    lblSubStage.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.14;
                    // Row heights are constants captured from the font sizes at add time, so each
                    // layout is removed and re-added to take new constraints and to stay in
                    // mainLayout only once.
                    mainLayout.Children.Remove(layoutGoFast);
                    mainLayout.Children.Remove(layoutSlowDown);
                    mainLayout.Children.Remove(layoutTimeToIdeal);
                    mainLayout.Children.Remove(layoutRegressive);
                    mainLayout.Children.Remove(layoutSubStage);
                    // Left hint row: on a 300×400 gauge x = 150 − 120 = 30, y = 200 − 75 = 125,
                    // width 120, height 0.08×300×1.3 = 31.2. Both hint labels share one font size,
                    // so either can give the height.
                    mainLayout.Children.Add(
                        layoutGoFast,
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            (view.Width / 2) - (Math.Min(view.Width, view.Height) * 0.40)
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            (view.Height / 2) - (Math.Min(view.Width, view.Height) / 4)
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            Math.Min(view.Width, view.Height) * 0.40
                        ),
                        Constraint.Constant(lblSlowDown.FontSize * 1.3)
                    );
                    // Right hint row: starts at 0.4 of the gauge width on the same top line as the
                    // left row, and is half the smaller side wide.
                    mainLayout.Children.Add(
                        layoutSlowDown,
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Width / 2.5
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            (view.Height / 2) - (Math.Min(view.Width, view.Height) / 4)
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            Math.Min(view.Width, view.Height) * 0.50
                        ),
                        Constraint.Constant(lblGoFast.FontSize * 1.3)
                    );
                    // Time-to-ideal row sits on the horizontal centre line, and its right edge
                    // lands exactly at the gauge's vertical centre line.
                    mainLayout.Children.Add(
                        layoutTimeToIdeal,
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Width / 2 - (Math.Min(view.Width, view.Height) * 0.5)
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Height / 2
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            Math.Min(view.Width, view.Height) * 0.50
                        ),
                        Constraint.Constant(lblTimeToIdeal.FontSize * 1.3)
                    );
                    // Regressive row is right of centre and raised by one row height, so its
                    // bottom edge meets the centre line above the substage row.
                    mainLayout.Children.Add(
                        layoutRegressive,
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Width / 2
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Height / 2 - lblRegressive.FontSize * 1.3
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            Math.Min(view.Width, view.Height) * 0.50
                        ),
                        Constraint.Constant(lblRegressive.FontSize * 1.3)
                    );
                    // Substage row starts at 45% of the width just below the centre line, beside
                    // the time-to-ideal row.
                    mainLayout.Children.Add(
                        layoutSubStage,
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Width * 0.45
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            view.Height / 2
                        ),
                        Constraint.RelativeToView(this.gauge1, (parent, view) =>
                            Math.Min(view.Width, view.Height) * 0.55
                        ),
                        Constraint.Constant(lblSubStage.FontSize * 1.3)
                    );
                }
            }
        }
        /// <summary>
        /// Each call adds both handlers again, so pair it with RemoveBindings before switching to
        /// another data object.
        /// </summary>
        public void SetRegularityData(RegularityData regularityData) {
            this._RegularityData = regularityData;
            this._RegularityData.PropertyChanged += RegularityData_PropertyChanged;
            GpsService.Instance.PropertyChanged += GpsService_PropertyChanged;
            // Set current values
            UpdateTimeToIdeal();
            UpdateTimeToIdealText();
            UpdateCronometer();
            UpdateSubStage();
            UpdateRegressive(_RegularityData);
        }
        /// <summary>
        /// Unsubscribes from _RegularityData, so it must be given the same object that
        /// SetRegularityData attached to.
        /// </summary>
        public void RemoveBindings() {
            this._RegularityData.PropertyChanged -= RegularityData_PropertyChanged;
            GpsService.Instance.PropertyChanged -= GpsService_PropertyChanged;
        }
        /// <summary>
        /// Only UpdateTimeToIdealText runs here, and it writes only when chronometer mode is off.
        /// After switching chronometer mode on, the cached text stays until the next
        /// ChronometerShortText change.
        /// </summary>
        public void OnTimeToIdealTapped() {
            SoundService.Instance.Beep();
            AppSettings.ShowCronoInsteadOfTimeToIdeal = !AppSettings.ShowCronoInsteadOfTimeToIdeal;
            UpdateTimeToIdealText();
        }
        public void OnRegressiveTapped() {
            SoundService.Instance.Beep();
            AppSettings.ShowRegressiveReference = !AppSettings.ShowRegressiveReference;
            // Reads the service's data object, not the cached _RegularityData.
            RegularityData regData = StageNavigationService.Instance.RegularityData;
            this.UpdateRegressive(regData);
        }
        public void OnSubStageTapped() {
            SoundService.Instance.Beep();
            // Change compass to SubStage or inverse
            AppSettings.ShowCompassInsteadOfSubStage = !AppSettings.ShowCompassInsteadOfSubStage;
            UpdateSubStage();
        }
        /// <summary>
        /// Routes each property change to the cache it feeds, and ignores unlisted names; no label
        /// is touched until UpdateUI.
        /// </summary>
        private void RegularityData_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(RegularityData.TimeToIdeal)) {
                this.UpdateTimeToIdeal();
            } else if (e.PropertyName == nameof(RegularityData.TimeToIdealText)) {
                this.UpdateTimeToIdealText();
            } else if (e.PropertyName == nameof(RegularityData.TablaTime)) {
                this.UpdateTablaTime();
            } else if (e.PropertyName == nameof(RegularityData.ChronometerShortText)) {
                this.UpdateCronometer();
            } else if (e.PropertyName == nameof(RegularityData.KmRegressiveReference)
                    || e.PropertyName == nameof(RegularityData.KmRegressiveSubStage)) {
                this.UpdateRegressive(_RegularityData);
            } else if (e.PropertyName == nameof(RegularityData.SubStageText)) {
                this.UpdateSubStage();
            }
        }
        /// <summary>
        /// Decimal converted to double for the needle; the value shows only on the next UpdateUI
        /// that sees new text.
        /// </summary>
        private void UpdateTimeToIdeal() {
            // Update Needle
            timeToIdealValue = Convert.ToDouble(_RegularityData.TimeToIdeal);
        }
        private void UpdateTimeToIdealText() {
            if (!AppSettings.ShowCronoInsteadOfTimeToIdeal) {
                // Update Time To Ideal text
                timeToIdealText = _RegularityData.TimeToIdealText;
                timeToIdealTitle = Texts.TimeToIdeal;
            }
        }
        /// <summary>
        /// Both this and UpdateTimeToIdealText write while chronometer mode is off, so the title
        /// switches between Tablas and time to ideal according to which property changed last.
        /// </summary>
        private void UpdateTablaTime() {
            if (!AppSettings.ShowCronoInsteadOfTimeToIdeal) {
                // Update Tabla time text
                timeToIdealText = _RegularityData.TablaTime;
                timeToIdealTitle = Texts.Tablas;
            } 
        }
        private void UpdateCronometer() {
            // Update Cronometer text
            if (AppSettings.ShowCronoInsteadOfTimeToIdeal) {
                timeToIdealText = _RegularityData.ChronometerShortText;
                timeToIdealTitle = Texts.Chronometer;
            }
        }
        /// <summary>
        /// A reference flagged RefXXX on the next or the current reference masks the distance with
        /// a placeholder and leaves the previous title in place.
        /// </summary>
        private void UpdateRegressive(RegularityData regData) {
            if (regData.NextReference != null && regData.NextReference.RefXXX) {
                strRegressive = "X.XX";
            } else if (regData.ActualReference != null && regData.ActualReference.RefXXX) {
                strRegressive = "X.XX";
            } else {
                if (AppSettings.ShowRegressiveReference) {
                    // Work10m picks two decimals rather than three: 1.2345 becomes "1.23" instead
                    // of "1.235".
                    strRegressive = regData.KmRegressiveReference.ToString(AppSettings.Work10m ? "f2" : "f3");
                    strRegressiveTitle = Texts.Regressive + " Ref";
                } else {
                    strRegressive = regData.KmRegressiveSubStage.ToString(AppSettings.Work10m ? "f2" : "f3");
                    strRegressiveTitle = Texts.Regressive + " SS";
                }

            }
        }
        /// <summary>
        /// Substage text comes from the service's data object, not from _RegularityData.
        /// </summary>
        private void UpdateSubStage() {
            if (AppSettings.ShowCompassInsteadOfSubStage) {
                strSubStage = GpsService.Instance.CompassText;
                strSubStageTitle = Texts.Compass;
            } else {
                strSubStage = StageNavigationService.Instance.RegularityData.SubStageText;
                strSubStageTitle = Texts.SubStage;
            }
        }
        /// <summary>
        /// Compass updates are used only while compass mode is on; other GPS property changes are
        /// ignored.
        /// </summary>
        private void GpsService_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (AppSettings.ShowCompassInsteadOfSubStage && e.PropertyName == nameof(GpsService.CompassText)) {
                // Update SubStage (show compass text)
                UpdateSubStage();
            }
        }
        /// <summary>
        /// Each label is written only when its cached value differs from what it shows. The needle
        /// moves and colours refresh only when the time text changes, not when only TimeToIdeal
        /// changes.
        /// </summary>
        public void UpdateUI() {
            if (lblTimeToIdeal.Text != this.timeToIdealText) {
                // Update Time To Ideal
                lblTimeToIdeal.Text = this.timeToIdealText;
                var val = this.timeToIdealValue;
                try {
                    // Clamps to the scale ends: with a −10 to 10 scale, 15 becomes 10.
                    if (val < timeScale.StartValue) {
                        val = timeScale.StartValue;
                    } else if (val > timeScale.EndValue) {
                        val = timeScale.EndValue;
                    }
                } catch { }

                // Skips a needle update when the clamped value is unchanged, except on the first
                // render.
                if (forceCallUpdateUI || val != needleTimeToIdeal.Value) {
                    try {
                        needleTimeToIdeal.Value = val;
                    } catch { }

                    forceCallUpdateUI = false;
                }
                this.BindTimeToIdealExtras();
            }
            if (lblTimeToIdealTitle.Text != this.timeToIdealTitle) {
                // Update Time To Ideal title
                lblTimeToIdealTitle.Text = this.timeToIdealTitle;
            }
            // A regressive text change also recolours the substage label; the substage colour has
            // no separate trigger.
            if (lblRegressive.Text != strRegressive) {
                // Update Regressive
                lblRegressive.Text = this.strRegressive;
                this.BindRegressiveExtras();
                this.BindSubStageExtras();
            }
            if (lblRegressiveTitle.Text != strRegressiveTitle) {
                // Update Regressive title
                lblRegressiveTitle.Text = this.strRegressiveTitle;
            }
            // Text such as "01 > 4" splits into "01 " at full size and " ⇒ 4" at half size.
            if (strLastSubStage != strSubStage) {
                // Update Substage
                strLastSubStage = strSubStage;
                // Set string: "01 > 4" format 
                string[] textSplit = strSubStage.Split('>');
                if (textSplit.Length == 2) {
                    // Plain Text is cleared before FormattedText is set so the formatted spans are
                    // what shows.
                    if (!string.IsNullOrWhiteSpace(lblSubStage.Text)) {
                        lblSubStage.Text = null;
                    }
                    FormattedString formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span { Text = textSplit[0] });
                    formattedText.Spans.Add(new Span { Text = " ⇒" + textSplit[1], FontSize = lblSubStage.FontSize * 0.5 });
                    lblSubStage.FormattedText = formattedText;
                } else {
                    if (lblSubStage.FormattedText != null && lblSubStage.FormattedText.Spans != null) {
                        lblSubStage.FormattedText.Spans.Clear();
                        lblSubStage.FormattedText = null;
                    }
                    lblSubStage.Text = strSubStage;
                }
            }
            if (lblSubStageTitle.Text != strSubStageTitle) {
                // Update Substage title
                lblSubStageTitle.Text = strSubStageTitle;
            }
        }

        /// <summary>
        /// Text of six or more characters shrinks from 0.14 to 0.12 of the gauge's smaller side so
        /// it fits its row.
        /// </summary>
        private void BindTimeToIdealExtras() { 
            // Size
            if (lblTimeToIdeal.Text != null && lblTimeToIdeal.Text.Length >= 6) {
                // 6 chars or more
                lblTimeToIdeal.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.12;
            } else {
                lblTimeToIdeal.FontSize = Math.Min(this.gauge1.Width, this.gauge1.Height) * 0.14;
            }
            // Color
            if (AppSettings.ShowCronoInsteadOfTimeToIdeal) {
                lblSlowDown.IsVisible = false;
                lblGoFast.IsVisible = false;
                lblTimeToIdeal.TextColor = Color.White;
                lblTimeToIdealTitle.TextColor = lblTimeToIdeal.TextColor;
            } else {
                // The ±2 checks come first so the bold hints win; with a limit of 1, −3 gives a
                // bold slow-down hint in red, −1.5 a plain one, 1.5 a plain go-fast hint in light
                // green, and 0.5 yellow with no hint.
                if (_RegularityData.TimeToIdeal < -2m) {
                    lblSlowDown.FontAttributes = FontAttributes.Bold;
                    lblSlowDown.IsVisible = true;
                    lblGoFast.IsVisible = false;
                    lblTimeToIdeal.TextColor = Color.Red;
                    lblTimeToIdealTitle.TextColor = lblTimeToIdeal.TextColor;
                } else if (_RegularityData.TimeToIdeal < (-AppSettings.TimeDelayedOrAdvancedLimit)) {
                    lblSlowDown.FontAttributes = FontAttributes.None;
                    lblSlowDown.IsVisible = true;
                    lblGoFast.IsVisible = false;
                    lblTimeToIdeal.TextColor = Color.Red;
                    lblTimeToIdealTitle.TextColor = lblTimeToIdeal.TextColor;
                } else if (_RegularityData.TimeToIdeal > 2m) {
                    lblSlowDown.IsVisible = false;
                    lblGoFast.FontAttributes = FontAttributes.Bold;
                    lblGoFast.IsVisible = true;
                    lblTimeToIdeal.TextColor = Color.LightGreen;
                    lblTimeToIdealTitle.TextColor = lblTimeToIdeal.TextColor;
                } else if (_RegularityData.TimeToIdeal > (AppSettings.TimeDelayedOrAdvancedLimit)) {
                    lblSlowDown.IsVisible = false;
                    lblGoFast.FontAttributes = FontAttributes.None;
                    lblGoFast.IsVisible = true;
                    lblTimeToIdeal.TextColor = Color.LightGreen;
                    lblTimeToIdealTitle.TextColor = lblTimeToIdeal.TextColor;
                } else {
                    lblSlowDown.IsVisible = false;
                    lblGoFast.IsVisible = false;
                    lblTimeToIdeal.TextColor = Color.Yellow;
                    lblTimeToIdealTitle.TextColor = lblTimeToIdeal.TextColor;
                }
            }
        }
        /// <summary>
        /// Colour bands by remaining km: up to 0.08 red, up to 0.2 yellow, up to 0.3 light green,
        /// above that white. For example, 0.15 falls in band 2, yellow. The band cache skips
        /// re-setting a colour inside the same band.
        /// </summary>
        private void BindRegressiveExtras() {
            RegularityData regData = StageNavigationService.Instance.RegularityData;
            decimal value = regData.KmRegressiveSubStage;
            if (AppSettings.ShowRegressiveReference) {
                value = regData.KmRegressiveReference;
            }
            if ((value <= 0.08m) && lastRegressiveExtras != 1) {
                lastRegressiveExtras = 1;
                lblRegressive.TextColor = Color.Red;
                lblRegressiveTitle.TextColor = lblRegressive.TextColor;
            } else if ((value > 0.08m) && (value <= 0.2m) && lastRegressiveExtras != 2) {
                lastRegressiveExtras = 2;
                lblRegressive.TextColor = Color.Yellow;
                lblRegressiveTitle.TextColor = lblRegressive.TextColor;
            } else if ((value > 0.2m) && (value <= 0.3m) && lastRegressiveExtras != 3) {
                lastRegressiveExtras = 3;
                lblRegressive.TextColor = Color.LightGreen;
                lblRegressiveTitle.TextColor = lblRegressive.TextColor;
            } else if (value > 0.3m && lastRegressiveExtras != 4) {
                // more than 300m 
                lastRegressiveExtras = 4;
                lblRegressive.TextColor = Color.White;
                lblRegressiveTitle.TextColor = lblRegressive.TextColor;
            }
        }
        /// <summary>
        /// Same bands as the regressive readout, but always from the substage distance whatever the
        /// reference flag says.
        /// </summary>
        private void BindSubStageExtras() {
            RegularityData regData = StageNavigationService.Instance.RegularityData;
            decimal val = regData.KmRegressiveSubStage;
            if ((val <= 0.08m) && lastSubstageExtras != 1) {
                lastSubstageExtras = 1;
                lblSubStage.TextColor = Color.Red;
                lblSubStageTitle.TextColor = lblSubStage.TextColor;
            } else if ((val > 0.08m) && (val <= 0.2m) && lastSubstageExtras != 2) {
                lastSubstageExtras = 2;
                lblSubStage.TextColor = Color.Yellow;
                lblSubStageTitle.TextColor = lblSubStage.TextColor;
            } else if ((val > 0.2m) && (val <= 0.3m) && lastSubstageExtras != 3) {
                lastSubstageExtras = 3;
                lblSubStage.TextColor = Color.LightGreen;
                lblSubStageTitle.TextColor = lblSubStage.TextColor;
            } else if (val > 0.3m && lastSubstageExtras != 4) {
                // more than 300m 
                lastSubstageExtras = 4;
                lblSubStage.TextColor = Color.White;
                lblSubStageTitle.TextColor = lblSubStage.TextColor;
            }
        }
    }
}
