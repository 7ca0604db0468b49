/*
 * Shows a keypad overlay that lets the user correct the trip odometer at a lap or at a checkpoint
 * reference. The lap box button opens it by starting a lap on the odometer and freezing the
 * chronometer text. A second lap press confirms or cancels. While it is open, the up/down buttons
 * and the number, backspace and zero commands edit KmNew as text. OkClick then parses KmNew and
 * passes it to LapFinish or to Ckm, chosen by isCkm. SetBoxButtonsEvents must be called before the
 * box buttons reach this view, and Dispose clears the lap and checkpoint handlers.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Rabbit2.Controls.Popups;
using Rabbit2.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitLap : ContentView, IDisposable
    {
        // Bindable properties
        public static readonly BindableProperty FreezeTimeProperty = BindableProperty.Create(nameof(FreezeTime), typeof(string), typeof(RabbitLap), null, BindingMode.OneWay);
        /// <summary>
        /// Holds the chronometer reading captured when the dialog opens, formatted as hours,
        /// minutes, seconds and tenths.
        /// </summary>
        public string FreezeTime { get => (string)GetValue(FreezeTimeProperty); set => SetValue(FreezeTimeProperty, value); }

        public static readonly BindableProperty KmOldProperty = BindableProperty.Create(nameof(KmOld), typeof(string), typeof(RabbitLap), null, BindingMode.OneWay);
        /// <summary>
        /// Holds the reading from LapStart as text. OpenLapDialog fills KmNew with the same string,
        /// so equality with KmNew means the user has not edited anything yet.
        /// </summary>
        public string KmOld { get => (string)GetValue(KmOldProperty); set => SetValue(KmOldProperty, value); }

        public static readonly BindableProperty KmNewProperty = BindableProperty.Create(nameof(KmNew), typeof(string), typeof(RabbitLap), null, BindingMode.OneWay);
        /// <summary>
        /// Edited value as text, which may hold partial input such as "12." or "" while typing.
        /// </summary>
        public string KmNew { get => (string)GetValue(KmNewProperty); set => SetValue(KmNewProperty, value); }

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(RabbitLap), 0d, BindingMode.OneWay);
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public static readonly BindableProperty FontSizeBtnProperty = BindableProperty.Create(nameof(FontSizeBtn), typeof(double), typeof(RabbitLap), 0d, BindingMode.OneWay);
        public double FontSizeBtn { get => (double)GetValue(FontSizeBtnProperty); set => SetValue(FontSizeBtnProperty, value); }

        // Fields
        private double width;
        private double height;
        private readonly CultureInfo _enUS = new CultureInfo("en-US");
        private const string bgColor = "404040";
        /// <summary>
        /// Chooses which odometer call OkClick makes. The checkpoint button sets it while the
        /// dialog is open, and opening the dialog or a successful checkpoint save clears it.
        /// </summary>
        private bool isCkm = false;

        public ICommand NumberButtonCommand { get; private set; }
        public ICommand BackSpaceCommand { get; private set; }
        public ICommand ZeroCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public RabbitLap()
        {
            NumberButtonCommand = new Command<string>(NumberButtonClick);
            BackSpaceCommand = new Command(BackSpaceClick);
            ZeroCommand = new Command(ZeroClick);
            OkCommand = new Command(OkClick);
            CancelCommand = new Command(CancelClick);

            // The commands are assigned before the binding context is set below, because these
            // properties raise no change notification and a later assignment would not reach the
            // bindings.
            InitializeComponent();

            this.BindingContext = this;
            // IsVisible doubles as the dialog-open flag that the box button handlers test.
            this.IsVisible = false;
            this.BackgroundColor = Xamarin.Forms.Color.FromHex(bgColor);
        }

        public void SetBoxButtonsEvents()
        {
            BoxButtonsService.Instance.SetOnLap(BoxButtons_OnLap);
            BoxButtonsService.Instance.SetOnCkm(BoxButtons_OnCkm);
        }

        private void BoxButtons_OnLap(object sender, EventArgs e)
        {
            if (IsVisible)
            {
                // A lap press while open acts as confirm. It saves only if the value differs from
                // KmOld and otherwise closes without saving.
                if (KmNew != KmOld)
                    OkClick();
                else
                    CancelClick();
                return;
            }

            OpenLapDialog();
        }

        public void OpenLapDialog()
        {
            isCkm = false;
            // The up/down handler is attached only while the dialog is open, and CloseLapDialog
            // detaches it.
            BoxButtonsService.Instance.SetOnUpDown(BoxButtons_OnUpDown);

            var odoTripLap = StageNavigationService.Instance.OdoTrip.LapStart();
            string chronometerFormat = @"hh\:mm\:ss\.f";
            var freezeTime = StageNavigationService.Instance.StageNavigator.Chronometer().ToString(chronometerFormat);
            FreezeTime = freezeTime;
            // Work10m gives two decimals, otherwise three. The en-US culture keeps the dot as
            // separator, so OkClick and the up/down handler can parse the text back.
            KmOld = odoTripLap.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
            KmNew = odoTripLap.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);

            Device.BeginInvokeOnMainThread(() =>
            {
                // Rebinding to KmOld undoes the checkpoint mode binding, which points this label
                // at the odometer's Km.
                lblKmOld.BindingContext = null;
                lblKmOld.RemoveBinding(Label.TextProperty);
                lblKmOld.SetBinding(Label.TextProperty, "KmOld", BindingMode.OneWay, null, null);
                lblKmOld.BindingContext = this;

                IsVisible = true;
            });
        }

        private void CloseLapDialog()
        {
            BoxButtonsService.Instance.SetOnUpDown(null);
            Device.BeginInvokeOnMainThread(() =>
            {
                IsVisible = false;
                // Restores the normal colour and the zero button that checkpoint mode changed.
                BackgroundColor = Xamarin.Forms.Color.FromHex(bgColor);
                btnZero.IsVisible = true;
            });
        }

        private void BoxButtons_OnCkm(object sender, EventArgs e)
        {
            if (IsVisible)
            {
                // KmNew becomes the next reference's km only when an actual reference exists.
                // Otherwise the typed value is kept and just saved through Ckm.
                isCkm = true;

                if (StageNavigationService.Instance.RegularityData.ActualReference != null)
                {
                    if (StageNavigationService.Instance.RegularityData.NextReference is Services.Models.Reference reference)
                        KmNew = reference.Km.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    BackgroundColor = Xamarin.Forms.Color.FromHex("B71C1C");
                    btnZero.IsVisible = false;

                    lblKmOld.BindingContext = null;
                    lblKmOld.RemoveBinding(Label.TextProperty);
                    // In checkpoint mode the label tracks the live odometer Km instead of the
                    // frozen KmOld, with the same number of decimals.
                    lblKmOld.SetBinding(Label.TextProperty, "Km", BindingMode.OneWay, null, AppSettings.Work10m ? "{0:f2}" : "{0:f3}");
                    lblKmOld.FontSize = FontSize;
                    lblKmOld.BindingContext = StageNavigationService.Instance.OdoTrip;
                });
            }
        }

        private void BoxButtons_OnUpDown(object sender, int e)
        {
            // Up/down moves the value by one unit of the last shown digit, e.g. "12.30" with e = 1
            // gives "12.31" when Work10m is set, or "12.301" from "12.300" otherwise. A value that
            // is not a number, such as an empty one or a lone ".", is left as it is.
            if (!decimal.TryParse(KmNew, NumberStyles.Number, _enUS, out decimal kmNewDecimal))
                return;

            kmNewDecimal += e * (AppSettings.Work10m ? 0.01M : 0.001M);

            KmNew = kmNewDecimal.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
        }

        private void NumberButtonClick(string number)
        {
            SoundService.Instance.Beep();
            // The first key after opening replaces the prefilled value instead of appending. For
            // example, KmOld "12.300" and a press of "5" gives "5".
            if (KmNew == KmOld)
                KmNew = "";

            // A second separator is ignored, so "12.3" followed by "." stays "12.3".
            if (number == "." && KmNew.Contains("."))
                return;

            KmNew += number;
        }

        private void BackSpaceClick()
        {
            SoundService.Instance.Beep();
            // Backspace on an empty value leaves it empty.
            if (KmNew.Length > 0)
                KmNew = KmNew.Substring(0, KmNew.Length - 1);
        }

        private void ZeroClick()
        {
            // With confirmation on, the reset and save run only from the popup callback when the
            // answer is yes.
            if (AppSettings.ConfirmOdoReset)
            {
                var cfg = new Popups.SfConfirm(Rabbit2.Resources.Texts.AreYouSure, Rabbit2.Resources.Texts.SetOdometerToZero,
                    ok =>
                    {
                        if (ok)
                        {
                            KmNew = 0.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
                            OkClick();
                        }
                    });

                Device.BeginInvokeOnMainThread(() =>
                {
                    cfg.Show();
                });

            }
            else
            {
                KmNew = 0.ToString(AppSettings.Work10m ? "f2" : "f3", _enUS);
                OkClick();
            }
        }

        private void OkClick()
        {
            SoundService.Instance.Beep();

            try
            {
                // Commas are turned into dots so either separator parses. Empty or non-numeric
                // text throws and lands in the catch, which shows an error and leaves the dialog
                // open for correction.
                decimal newKm = Convert.ToDecimal(KmNew.Replace(",", "."), _enUS);
                decimal oldKm = Convert.ToDecimal(KmOld.Replace(",", "."), _enUS);

                if (isCkm)
                {
                    StageNavigationService.Instance.OdoTrip.Ckm(newKm);
                    // Clearing the flag here means the next confirm without a fresh checkpoint
                    // press goes to LapFinish.
                    isCkm = false;
                }
                else
                    StageNavigationService.Instance.OdoTrip.LapFinish(newKm);

                CloseLapDialog();
            }
            catch
            {
                Application.Current.MainPage.DisplayAlert(Rabbit2.Resources.Texts.Error, Rabbit2.Resources.Texts.InvalidValue, "OK");
            }
        }

        private void CancelClick()
        {
            SoundService.Instance.Beep();
            CloseLapDialog();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can fire repeatedly with the same size, so the layout is rebuilt
            // only when the size actually changes.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // The named layout elements exist only after InitializeComponent, so a size pass
                // before that is skipped.
                if (mainLayout != null)
                {
                    // In landscape, fonts are 8% and 7% of height and the buttons move beside the
                    // top section, stacked vertically. For example, height 400 gives 32 and 28. In
                    // portrait, 5% and 4% are used and the buttons go below, so height 800 gives
                    // 40 and 32.
                    if (width > height)
                    {
                        FontSize = height * 0.08;
                        FontSizeBtn = height * 0.07;

                        mainLayout.Orientation = StackOrientation.Horizontal;
                        mainLayout.Children.Remove(layoutButtons);
                        layoutTop.Children.Add(layoutButtons);
                        layoutButtons.Orientation = StackOrientation.Vertical;
                    }
                    else
                    {
                        FontSize = height * 0.05;
                        FontSizeBtn = height * 0.04;

                        mainLayout.Orientation = StackOrientation.Vertical;
                        layoutTop.Children.Remove(layoutButtons);
                        mainLayout.Children.Add(layoutButtons);
                        layoutButtons.Orientation = StackOrientation.Horizontal;
                    }

                    // The label uses the button font size here, while checkpoint mode overrides it
                    // with FontSize.
                    lblKmOld.FontSize = FontSizeBtn;
                }
            }
        }

        public void Dispose()
        {
            // Only the lap and checkpoint handlers are cleared here, because CloseLapDialog
            // already detaches up/down.
            BoxButtonsService.Instance.SetOnLap(null);
            BoxButtonsService.Instance.SetOnCkm(null);
        }
    }
}
