/*
 * Popup for reversing the odometer adjustments logged for the current stage. PopulateList loads
 * that stage's adjustment logs into a multi-select list. OK closes the popup and records one
 * "Undo" lap on OdoTrip per selected log, offset by the negated adjustment, while Cancel only
 * closes it. PopulateList needs the content template to have run first, because the list is
 * created there.
 */
using System;
using Rabbit2.Controls.Helpers;
using Rabbit2.Resources;
using Rabbit2.Services;
using Rabbit2.Services.Db;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace Rabbit2.Controls.Popups
{
    /// <summary>
    /// Popup listing the current stage's odometer adjustments; each selected one is undone by
    /// applying its negative.
    /// </summary>
    public class SfUndoAdjust : SfPopupLayout
    {
        /// <summary>
        /// Assigned only inside the content template, so it stays null until the template builds
        /// the content; PopulateList and BtnOk_Clicked both dereference it.
        /// </summary>
        CollectionView list;

        public SfUndoAdjust()
        {
            Analytics.TrackEvent("SfUndoAdjust.constructor() - Start...");

            this.PopupView.AnimationMode = AnimationMode.SlideOnTop;
            this.PopupView.ShowHeader = true;
            this.PopupView.ShowFooter = false;
            // The popup height is 40% of the main display's height as reported by DeviceDisplay,
            // in pixels, so it is divided by the density to give device-independent units.
            this.PopupView.HeightRequest = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.4;
            this.PopupView.HeaderTitle = Texts.UndoAdjust;

            var contentTemplate = new DataTemplate(() =>
            {
                // Multiple selection lets several adjustments be undone with a single OK.
                list = new CollectionView
                {
                    SelectionMode = SelectionMode.Multiple,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label lblCreatedAt = new Label
                        {
                        };
                        // "{0:T}" shows CreatedAt as a long time of day in the current culture, so
                        // rows are told apart by time only, not by date.
                        lblCreatedAt.SetBinding(Label.TextProperty, "CreatedAt", stringFormat: "{0:T}");
                        lblCreatedAt.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                        lblCreatedAt.HorizontalTextAlignment = TextAlignment.Center;
                        lblCreatedAt.TextColor = Color.Black;
                        lblCreatedAt.Margin = new Thickness(10, 10, 10, 10);

                        Label lblDiff = new Label
                        {
                        };
                        // TimeToIdeal is bound without a format, so it shows in its default string
                        // form.
                        lblDiff.SetBinding(Label.TextProperty, "TimeToIdeal");
                        lblDiff.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                        lblDiff.HorizontalTextAlignment = TextAlignment.Center;
                        lblDiff.TextColor = Color.Black;
                        lblDiff.Margin = new Thickness(10, 10, 10, 10);

                        Grid layout = new Grid
                        {
                            Children = {
                                { lblCreatedAt, 0, 0 }, { lblDiff, 1, 0 }
                            }
                        };
                        return layout;
                    })
                };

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
                    Margin = new Thickness(50, 100, 50, 100),
                    Padding = new Thickness(10),
                    RowDefinitions =
                    {
                            new RowDefinition { Height = GridLength.Star },
                            new RowDefinition { Height = GridLength.Auto }
                    },
                    Children =
                    {
                        { list, 0, 0 },
                        { btnCancel, 0, 1 },
                        { btnOk, 1, 1 },
                    },
                };

                // The list spans both columns so it sits above both buttons.
                Grid.SetColumnSpan(list, 2);

                return stackPopup;
            });

            this.PopupView.ContentTemplate = contentTemplate;
            Analytics.TrackEvent("SfUndoAdjust().constructor - DONE!");
        }

        public void PopulateList()
        {
            // Only logs of the stage currently open in the navigator are listed.
            var stageName = StageNavigationService.Instance.StageNavigator.Stage.Name;
            // .Result blocks the calling thread until the query finishes. Each item must be a
            // LogTime, because BtnOk_Clicked casts to it.
            var source = MainService.LogsDb.GetLogsOnlyAdjusts(stageName).Result;

            list.ItemsSource = source;
        }

        void BtnOk_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            // The popup closes first, but SelectedItems is still read from the same list
            // afterwards.
            IsOpen = false;
            foreach (var item in list.SelectedItems)
            {
                // AdjustValue is in metres; negated and divided by 1000 it is the km that reverses
                // the adjustment, e.g. 50 becomes -0.050.
                decimal undoKm = ((LogTime)item).AdjustValue * -1 / 1000.0M;
                // Each selected log becomes its own lap: the value LapStart returns is finished at
                // that value plus undoKm, labelled "Undo". Selected adjustments of 50 and -20 give
                // two laps, offset by -0.050 km and +0.020 km.
                decimal lapKm = StageNavigationService.Instance.OdoTrip.LapStart();
                StageNavigationService.Instance.OdoTrip.LapFinish(lapKm + undoKm, "Undo");
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();
            // Cancel closes the popup and leaves OdoTrip unchanged.
            IsOpen = false;
        }
    }
}
