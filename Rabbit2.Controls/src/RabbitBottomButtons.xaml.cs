/*
 * Builds a strip of bottom buttons and routes their taps. Plus and minus go straight to
 * BoxButtonsService, while the more, fine-tune, reverse and ref-ext buttons raise this view's own
 * events for the host page. The ref-ext button starts hidden and is shown only while the stage
 * navigator's current substage has IsRefExt set. It is updated once at construction and again on
 * every SubStageChanged.
 */
using System;
using Rabbit2.Resources;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Rabbit2.Services.StageNavigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitBottomButtons : ContentView
    {
        public RabbitBottomButtons()
        {
            InitializeComponent();
            if (bottomButtons != null)
            {
                int up1 = AppSettings.Btn1UpValue;
                // With Work10m set, the configured step is multiplied by ten, so a Btn1UpValue of
                // 5 is shown as "+50".
                int firstButton = AppSettings.Work10m ? up1 * 10 : up1;
                int down1 = AppSettings.Btn1DownValue;
                int secondButton = AppSettings.Work10m ? down1 * 10 : down1;

                btnPlus.Text = (firstButton > 0 ? "+" : "") + firstButton;
                // Only positive values get an added "+". A negative value keeps its own "-", so -3
                // shows as "-3", and zero shows as "0".
                btnMinus.Text = (secondButton > 0 ? "+" : "") + secondButton;
                btnPlus.Clicked += BtnPlus_Clicked;
                btnMinus.Clicked += BtnMinus_Clicked;
                btnReverse.Clicked += BtnReverse_Clicked;
                btnMore.Clicked += BtnMore_Clicked;

                btnFineTune.Clicked += BtnFineTune_Clicked;

                btnRefExt.Clicked += BtnRefExt_Clicked;

                btnReverse.BackgroundColor = AppSettings.ReversedKm ? Color.Red : (Color)Resources["buttonColor"];                
                btnRefExt.IsVisible = false;

                // The view subscribes only if a navigator already exists when it is constructed.
                // Otherwise the ref-ext button stays hidden for the life of the view. The handler
                // is not unsubscribed here.
                if (StageNavigationService.Instance?.StageNavigator != null)
                {
                    if (StageNavigationService.Instance.StageNavigator.SubStageActual != null)
                    {
                        UpdateRefExtButton(StageNavigationService.Instance.StageNavigator.SubStageActual);
                    }

                    StageNavigationService.Instance.StageNavigator.SubStageChanged += StageNavigator_SubStageChanged;
                }
            }
        }

        private void BtnMore_Clicked(object sender, EventArgs e) => OnMoreTappedEvent?.Invoke();

        public event OnTapped OnRefExtTappedEvent;

        private void BtnFineTune_Clicked(object sender, EventArgs e) => OnFineTuneTappedEvent?.Invoke();

        private void BtnReverse_Clicked(object sender, EventArgs e) => OnReverseOdometerTappedEvent?.Invoke();

        /// <summary>
        /// The button does not follow the ReversedKm setting on its own, so the host must call this
        /// after changing it to refresh the red colour.
        /// </summary>
        public void ReverseOdometer() => btnReverse.BackgroundColor = AppSettings.ReversedKm ? Color.Red : (Color)Resources["buttonColor"];

        private void BtnMinus_Clicked(object sender, EventArgs e) => BoxButtonsService.Instance?.ClickedOnDown();

        private void BtnPlus_Clicked(object sender, EventArgs e) => BoxButtonsService.Instance?.ClickedOnUp();

        private void StageNavigator_SubStageChanged(SubStageExtended newSubStage) => UpdateRefExtButton(newSubStage);

        private void UpdateRefExtButton(SubStageExtended newSubStage)
        {
            if (btnRefExt != null)
            {
                // The visibility change is queued on the main thread and runs later, not inside
                // this call. Any exception raised there is logged rather than rethrown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (newSubStage != null)
                        {
                            btnRefExt.IsVisible = newSubStage.IsRefExt;
                        }
                        else
                        {
                            btnRefExt.IsVisible = false;
                        }
                    }
                   catch (Exception e)
                    {
                        ErrorLogger.TrackError(e, null);
                    }
                });
            }
        }

        public event OnTapped OnFineTuneTappedEvent;
        public event OnTapped OnReverseOdometerTappedEvent;

        private void BtnRefExt_Clicked(object sender, EventArgs e) => OnRefExtTappedEvent?.Invoke();

        public event OnTapped OnMoreTappedEvent;

        /// <summary>
        /// All four tap events share this parameterless delegate, so subscribers receive no sender
        /// or arguments.
        /// </summary>
        public delegate void OnTapped();
    }
}
