/*
 * A roadbook list row that redraws itself whenever its binding context becomes a RoadBookLine. It
 * fills the km labels, picks the header, background colour and picture (a built tulip or an image
 * file), and rewires tap gestures to commands created in the constructor. The rabbit, start-time
 * and GPS taps share one debounce timestamp. A confirmed reference tap reaches SetRefClickAux,
 * which moves the trip odometer or the current sub-stage to the line's km plus whatever was driven
 * while the dialog was open, then logs the change in metres. The row also follows IsPassed and
 * NotesChanged notifications from the line on display.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using Rabbit2.Controls.Popups;
using Rabbit2.Resources;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Rabbit2.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoadBookViewCell : ContentView {

        /// <summary>
        /// Background colours for the number area when the partial distance is short: color80m for
        /// a partial above 0 up to 0.080 km, color200m for a partial above 0.080 up to 0.200 km.
        /// </summary>
        readonly static Color color80m = Color.FromHex("FF6969");
        readonly static Color color200m = Color.FromHex("FFC369");

        /// <summary>
        /// One timestamp shared by the rabbit, start-time and GPS handlers, so a tap on any of them
        /// blocks the others for a second; it starts at the default DateTime, so the first tap
        /// passes.
        /// </summary>
        DateTime lastClickDebouncer;
        /// <summary>
        /// The line whose PropertyChanged this cell is subscribed to, kept so the handler can be
        /// detached when the binding context changes.
        /// </summary>
        RoadBookLine boundItem;


        /// <summary>
        /// Commands, font sizes and the rabbit button's visibility are set only when lblPartial
        /// exists after InitializeComponent; otherwise the commands stay null. The rabbit button is
        /// hidden for a pilot connection.
        /// </summary>
        public RoadBookViewCell() {
            InitializeComponent();
            if (lblPartial != null) {
                BtnRabbit_Tapped = new Command<RoadBookLine>(BtnRabbit_TappedCommand);
                SetStartTime_Tapped = new Command<RoadBookLine>(SetStartTime_TappedCommand);
                Gps_Tapped = new Command<RoadBookLine>(Gps_TappedCommand);
                Line_DoubleTapped = new Command<RoadBookLine>(Line_DoubleTappedCommand);
                SetFontSizes();
                btnRabbit.IsVisible = !AppSettings.IsConnectedAsPilot;
            }
        }

        /// <summary>
        /// Sizes are fractions of the configured row height; a height of 100 gives 20 for the
        /// partial, 30 for the km, 25 for the sub-stage type and 13 for the small labels. With a
        /// height of 0 or less, the XAML sizes stay.
        /// </summary>
        void SetFontSizes() {
            if (lblPartial != null && AppSettings.ListRoadBookRowHeight > 0) {
                lblPartial.FontSize = AppSettings.ListRoadBookRowHeight * 0.20;
                lblKm.FontSize = AppSettings.ListRoadBookRowHeight * 0.3;
                lblSubStageType.FontSize = AppSettings.ListRoadBookRowHeight * 0.25;
                lblExac.FontSize = AppSettings.ListRoadBookRowHeight * 0.13;
                lblZero.FontSize = AppSettings.ListRoadBookRowHeight * 0.13;
                lblSubStageNumber.FontSize = AppSettings.ListRoadBookRowHeight * 0.13;
                tulipInfo.FontSize = AppSettings.ListRoadBookRowHeight * 0.20;
            }
        }

        /// <summary>
        /// Every visual property is set on each bind, in both branches of each choice, so a
        /// recycled cell keeps nothing from its previous line. If the new context is not a
        /// RoadBookLine, the old subscription is still dropped and boundItem becomes null.
        /// </summary>
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            if (boundItem != null) {
                boundItem.PropertyChanged -= Item_PropertyChanged;
            }
            var item = boundItem = BindingContext as RoadBookLine;
            if (item != null) {
                // The format string comes from the line's Decimals: with Decimals 2 and KmPartial
                // 1.2345, the text is "1.23".
                lblPartial.Text = item.KmPartial.ToString("f" + item.Decimals.ToString());
                lblKm.Text = item.Km.ToString("f" + item.Decimals.ToString());
                lblExac.IsVisible = item.Exac;
                lblZero.IsVisible = item.ZeroOnStart;

                // A RefXXX line masks both numbers with a placeholder, overwriting the values set
                // just above.
                if (item.RefXXX) {
                    lblPartial.Text = "X.XX";
                    lblKm.Text = "X.XX";
                }
                // The sub-stage type and number appear only on the first line of a sub-stage,
                // meaning there is no previous line or the previous one has a different
                // SubStageNumber; later lines of the same sub-stage get an empty type and a hidden
                // number.
                if (item.Previous == null || (item.Previous != null && item.Previous.SubStageNumber != item.SubStageNumber)) {
                    // On a RefXXX line whose type begins with the neutral symbol, only the symbol
                    // is shown, followed by "??".
                    if (item.RefXXX && item.SubStageType.StartsWith(Enums.NeutralSymbol)) {
                        lblSubStageType.Text = Enums.NeutralSymbol + "??";
                    } else {
                        lblSubStageType.Text = item.SubStageType;
                    }
                    lblSubStageNumber.Text = "S" + item.SubStageNumber.ToString();
                    lblSubStageNumber.IsVisible = true;
                } else {
                    lblSubStageType.Text = "";
                    lblSubStageNumber.IsVisible = false;
                }
                // After a RefXXX line, the partial is masked and the background is white.
                // Otherwise it is coloured by KmPartial: 0.050 gives color80m, 0.150 gives
                // color200m, and 0.300 or 0 gives white.
                if (item.Previous != null && item.Previous.RefXXX) {
                    lblPartial.Text = "X.XX";
                    layoutNumbers.BackgroundColor = Color.White;
                } else {
                    if (item.KmPartial > 0 && item.KmPartial <= 0.080m) {
                        layoutNumbers.BackgroundColor = color80m;
                    } else if (item.KmPartial > 0.080m && item.KmPartial <= 0.200m) {
                        layoutNumbers.BackgroundColor = color200m;
                    } else {
                        layoutNumbers.BackgroundColor = Color.White;
                    }
                }

                // Lines built in the app show the tulip builder and info text. Imported lines show
                // a file from the rbk folder instead: RefNumber 42 gives roadbook_0042.webp, or
                // roadbook_0042.png when the race's RbkWithPng flag is set.
                if (item.CreatedInsideApp) {
                    imgRef.IsVisible = false;
                    tulipBuilder.IsVisible = true;
                    tulipInfo.IsVisible = true;

                    tulipBuilder.Images = item.TulipImages;
                    tulipInfo.Text = item.TulipInfo;
                } else {
                    imgRef.IsVisible = true;
                    tulipBuilder.IsVisible = false;
                    tulipInfo.IsVisible = false;

                    string imgExt = "webp";
                    if (StageNavigationService.Instance.StageNavigator.Race.RbkWithPng) {
                        imgExt = "png";
                    }
                    string imgFile = $"roadbook_{item.RefNumber.ToString("0000")}.{imgExt}";
                    var pathImages = CrossSystemIO.Instance.PathCombineWithRootDir("rbk");
                    imgRef.Source = System.IO.Path.Combine(pathImages, imgFile);
                }
                UpdateNotesImage(item);

                passedEffect.IsVisible = item.IsPassed;

                // Subscribed each time the binding context changes; the item shown before is
                // unsubscribed above, so a recycled cell receives events only from the item on
                // display.
                item.PropertyChanged += Item_PropertyChanged;

                //------------ double tapped ------------
                while (layoutLine.GestureRecognizers.Count > 0) {
                    layoutLine.GestureRecognizers.RemoveAt(0);
                }
                // Old recognizers are removed first so a recycled cell does not stack handlers.
                // The CommandParameter captures the binding context at bind time, so the command
                // receives this line even if the context later changes.
                layoutLine.GestureRecognizers.Add(new TapGestureRecognizer {
                    Command = Line_DoubleTapped,
                    CommandParameter = BindingContext,
                    NumberOfTapsRequired = 2
                });

                // ------------ PilotBtn ------------
                while (btnRabbit.GestureRecognizers.Count > 0) {
                    btnRabbit.GestureRecognizers.RemoveAt(0);
                }
                btnRabbit.GestureRecognizers.Add(new TapGestureRecognizer {
                    Command = BtnRabbit_Tapped,
                    CommandParameter = BindingContext,
                    NumberOfTapsRequired = 1
                });

                // ------------ SetStartTime ------------
                if (item.ZeroOnStart && !AppSettings.IsConnectedAsPilot) {
                    while (btnSetStartTime.GestureRecognizers.Count > 0) {
                        btnSetStartTime.GestureRecognizers.RemoveAt(0);
                    }
                    btnSetStartTime.GestureRecognizers.Add(new TapGestureRecognizer {
                        Command = SetStartTime_Tapped,
                        CommandParameter = BindingContext,
                        NumberOfTapsRequired = 1
                    });
                    btnSetStartTime.IsVisible = true;
                } else {
                    btnSetStartTime.IsVisible = false;
                }

                // ------------ Gps ------------
                if (item.Latitude != 0 && item.Longitude != 0) {
                    while (btnGps.GestureRecognizers.Count > 0) {
                        btnGps.GestureRecognizers.RemoveAt(0);
                    }
                    btnGps.GestureRecognizers.Add(new TapGestureRecognizer {
                        Command = Gps_Tapped,
                        CommandParameter = BindingContext,
                        NumberOfTapsRequired = 1
                    });
                    btnGps.IsVisible = true;
                } else {
                    btnGps.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Reads BindingContext rather than sender, and reacts to only two names: IsPassed toggles
        /// the passed overlay, and NotesChanged reloads the note image.
        /// </summary>
        void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            var item = BindingContext as RoadBookLine;
            if (item != null) {
                if (e.PropertyName == "IsPassed") {
                    passedEffect.IsVisible = item.IsPassed;
                } else if (e.PropertyName == "NotesChanged") {
                    UpdateNotesImage(item);
                }
            }
        }

        /// <summary>
        /// The image is cleared first so no stale note remains. A note is shown only when notes are
        /// not hidden in settings and a file such as note_0042.png (RefNumber 42) exists in the rbk
        /// folder.
        /// </summary>
        void UpdateNotesImage(RoadBookLine item) {
            imgNotes.Source = null;
            if (!AppSettings.HideNotesOnRoadBookViewCell) {
                var notePath = CrossSystemIO.Instance.PathCombineWithRootDir("rbk") + "/note_" + item.RefNumber.ToString("0000") + ".png";
                if (CrossSystemIO.Instance.FileExists(notePath)) {
                    imgNotes.Source = ImageSource.FromFile(notePath);
                }
            }
        }

        // --------------------------------------------------
        // Rabbit Button

        public ICommand BtnRabbit_Tapped { get; set; }
        /// <summary>
        /// A tap is ignored until 1000 ms have passed since the last accepted tap. If one is
        /// accepted at time t, a tap at t+900 ms is dropped, and because of &gt;=, so is one at
        /// exactly t+1000 ms; one at t+1001 ms is accepted.
        /// </summary>
        private void BtnRabbit_TappedCommand(object obj) {
            if (lastClickDebouncer.AddMilliseconds(1000) >= DateTime.Now) {
                return;
            }
            lastClickDebouncer = DateTime.Now;
            RoadBookLine rbl = (RoadBookLine)obj;

            Device.BeginInvokeOnMainThread(() => {
                SetRefClick(rbl);
            });
        }

        // --------------------------------------------------
        // SetStartTime Button

        public ICommand SetStartTime_Tapped { get; set; }
        /// <summary>
        /// KmAbsolute is read at tap time, before the dialog opens, so SetRefClickAux can add the
        /// distance driven while the user decides. On confirmation, a non-RefXXX line is
        /// re-referenced first, then OnSetStartTimeClick is raised with null arguments; RefXXX
        /// lines only raise the event.
        /// </summary>
        private void SetStartTime_TappedCommand(object obj) {
            if (lastClickDebouncer.AddMilliseconds(1000) >= DateTime.Now) {
                return;
            }
            lastClickDebouncer = DateTime.Now;
            RoadBookLine rbl = (RoadBookLine)obj;
            SoundService.Instance.Beep();

            decimal absKmOnClick = StageNavigationService.Instance.OdoTrip.KmAbsolute;

            var cfg = new SfConfirm(Texts.AreYouSure, Texts.ChangeStageStartTime + "?", new SfConfirm.OnSfConfirm((bool ok) => {
                if (ok) {
                    if (!rbl.RefXXX) {
                        SetRefClickAux(rbl, absKmOnClick);
                    }
                    rbl.OnSetStartTimeClick?.Invoke(rbl, null);
                }
            }), Texts.Yes, Texts.No);

            Device.BeginInvokeOnMainThread(() => {
                cfg.Show();
            });
        }

        // --------------------------------------------------
        // Gps Button

        public ICommand Gps_Tapped { get; set; }
        /// <summary>
        /// Opens the device map app in driving mode at the line's coordinates. A failure is caught
        /// inside the async lambda and turned into an alert that shows the coordinates.
        /// </summary>
        private void Gps_TappedCommand(object obj) {
            if (lastClickDebouncer.AddMilliseconds(1000) >= DateTime.Now) {
                return;
            }
            lastClickDebouncer = DateTime.Now;
            RoadBookLine rbl = (RoadBookLine)obj;
            Device.BeginInvokeOnMainThread(async () => {
                try {
                    SoundService.Instance.Beep();

                    var location = new Location(rbl.Latitude, rbl.Longitude);
                    var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                    await Map.OpenAsync(location, options);
                } catch (Exception) {
                    var cfg = new AlertConfig() { Title = Texts.Error, Message = $"Can't open Maps app (lat:{rbl.Latitude}, lon:{rbl.Longitude})!" };
                    Device.BeginInvokeOnMainThread(() => {
                        UserDialogs.Instance.AlertAsync(cfg, null);
                    });
                }
            });
        }

        // --------------------------------------------------
        void SetRefClick(RoadBookLine rbl) {
            // A RefXXX line cannot be used as a reference and gets an error alert. For other
            // lines, the confirmation text shows the reference number and its km, or zero
            // formatted to the line's decimals ("0.00" for Decimals 2) on ZeroOnStart lines.
            SoundService.Instance.Beep();
            if (!rbl.RefXXX) {
                // Neste ponto KmAbsolute já inclui o incremento do click
                decimal absKmOnClick = StageNavigationService.Instance.OdoTrip.KmAbsolute;
                string rbKms = rbl.ZeroOnStart ? 0.ToString("f" + rbl.Decimals.ToString()) : rbl.Km.ToString("f" + rbl.Decimals.ToString());
                var cfg = new SfConfirm(Texts.AreYouSure, string.Format(Texts.ChangeReferenceWarning, rbl.RefNumber, rbKms), new SfConfirm.OnSfConfirm((bool ok) => {
                    if (ok) {
                        SoundService.Instance.Beep();
                        SetRefClickAux(rbl, absKmOnClick);
                    }
                }), Texts.Yes, Texts.No);
                Device.BeginInvokeOnMainThread(() => {
                    try {
                        cfg.Show();
                    } catch {
                    }
                });
            } else {
                var cfg = new AlertConfig {
                    Title = Texts.Error,
                    Message = Texts.ActionNotAllowed
                };
                Device.BeginInvokeOnMainThread(() => {
                    UserDialogs.Instance.AlertAsync(cfg, null);
                });
            }
        }

        /// <summary>
        /// Re-enables auto scroll, then corrects the distance. For sub-stage 0, the trip odometer
        /// is shifted so its Km equals the line's Km plus the distance driven since the tap. For
        /// example, a tap at absolute 50.000, confirmation at 50.030, odometer Km 12.400 and line
        /// Km 12.500 give 0.100 + 0.030 = 0.130, logged as "Rbk +130" with value 130.
        /// </summary>
        static void SetRefClickAux(RoadBookLine rbl, decimal absKmOnClick) {
            AppSettings.AutoScrollEnabled = true;
            if (rbl.SubStageNumber == 0) {
                // Neste ponto KmAbsolute não inclui o incremento do click
                var kmTotalDelta = StageNavigationService.Instance.OdoTrip.KmAbsolute - absKmOnClick;
                var odoTripDelta = (rbl.Km - StageNavigationService.Instance.OdoTrip.Km) + kmTotalDelta;

                StageNavigationService.Instance.OdoTrip.AddKmsPrivate(odoTripDelta);

                StageNavigationService.Instance.StageNavigator.CalcTrechoAtual();
                StageNavigationService.Instance.OdoTrip.OnPropertyChanged("Km");

                // Positive deltas get a "+" sign, negatives keep their "-" (-0.045 gives "Rbk
                // -45"), and zero shows "Rbk 0"; the integer passed to the log truncates the
                // metres.
                var desc = "Rbk " + (odoTripDelta > 0 ? "+" : "") + (odoTripDelta * 1000).ToString("f0");
                MainService.AddNewLog(true, desc, (int)(odoTripDelta * 1000));
            } else {
                var race = StageNavigationService.Instance.StageNavigator.Race;
                // Sub-stage numbers are 1-based into the selected stage's SubStages list, so
                // sub-stage 1 is index 0.
                var subStage = race.Stages[race.SelectedStageIndex].SubStages[rbl.SubStageNumber - 1];
                var kmDiff = StageNavigationService.Instance.OdoTrip.KmAbsolute - absKmOnClick;
                // kmDiff is the distance driven since the tap plus, unless the line is ZeroOnStart
                // or the sub-stage has no KmIni, the line's offset into the sub-stage. Driving
                // 0.020 with Km 3.500 and KmIni 3.000 passes 0.520 to SetTrechoAtual, whose
                // returned delta is logged.
                if (!rbl.ZeroOnStart) {
                    if (subStage.KmIni.HasValue) {
                        kmDiff += rbl.Km - subStage.KmIni.Value;
                    }
                }
                var kmDelta = StageNavigationService.Instance.StageNavigator.SetTrechoAtual(subStage, kmDiff);

                var desc = "Rbk " + (kmDelta > 0 ? "+" : "") + (kmDelta * 1000).ToString("f0");
                MainService.AddNewLog(true, desc, (int)(kmDelta * 1000));
            }
        }


        public ICommand Line_DoubleTapped { get; set; }
        /// <summary>
        /// A double tap is not debounced; it raises the line's OnLineDoubleTap with null arguments.
        /// </summary>
        private void Line_DoubleTappedCommand(object obj) {
            var item = (RoadBookLine)obj;
            item.OnLineDoubleTap?.Invoke(item, null);
        }

    }
}
