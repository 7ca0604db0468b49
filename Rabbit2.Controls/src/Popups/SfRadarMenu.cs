/*
 * Shows a popup with two SpeedSignal controls side by side, one for a fixed radar speed and one
 * for a percentage, both filled from AppSettings. Tapping either opens an Acr.UserDialogs number
 * prompt seeded with the current setting. On OK the text is parsed as an integer, saved back to
 * AppSettings and shown on the tapped control; a failed parse raises an error alert instead.
 * Cancel leaves the setting unchanged.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Rabbit2.Services;
using Syncfusion.XForms.PopupLayout;
using System;
using Xamarin.Forms;

namespace Rabbit2.Controls.Popups
{
    using Resources = Rabbit2.Resources.Texts;

    public class SfRadarMenu : SfPopupLayout
    {

        /// <summary>
        /// Kept in fields so the prompt callbacks can update the controls built by the template's
        /// latest run.
        /// </summary>
        SpeedSignal ctrFixedRadar, ctrPercentageRadar;

        public SfRadarMenu()
        {
            Analytics.TrackEvent($"SfRadarMenu.constructor() - Start...");

            PopupView.AnimationMode = AnimationMode.SlideOnTop;
            PopupView.ShowHeader = true;
            PopupView.HeaderTitle = "Radar Alert"; 
            PopupView.ShowFooter = false;

            DataTemplate tmplView = new DataTemplate(() =>
            {
                ctrFixedRadar = new SpeedSignal();
                ctrPercentageRadar = new SpeedSignal();
                ctrPercentageRadar.FontSize = 30;

                ctrFixedRadar.SpeedSignalTapped += SetFixedRadar_Tapped;
                ctrPercentageRadar.SpeedSignalTapped += SetPercentageRadar_Tapped;

                ctrFixedRadar.SpeedValue = AppSettings.FixedRadar.ToString();
                // The percentage is shown with a trailing percent sign, while the fixed value is
                // shown bare.
                ctrPercentageRadar.SpeedValue = AppSettings.PercentageRadar.ToString() + "%";

                Grid grdButtons = new Grid();
                grdButtons.BackgroundColor = Color.White;
                grdButtons.Padding = new Thickness(10, 10, 10, 10);
                grdButtons.Children.Add(ctrFixedRadar, 0, 0);
                grdButtons.Children.Add(ctrPercentageRadar, 1, 0);

                return grdButtons;
            });

            PopupView.ContentTemplate = tmplView;

            Analytics.TrackEvent("SfRadarMenu().constructor - DONE!");
        }


        private void SetFixedRadar_Tapped()
        {
            var cfg = new PromptConfig
            {
                Title = Resources.FixedRadar + ":",
                Text = AppSettings.FixedRadar.ToString(),
                InputType = Acr.UserDialogs.InputType.Number
            };

            cfg.OnAction = new Action<PromptResult>((result) =>
            {
                if (result.Ok)
                {
                    // Commas become dots, then the text must parse as a whole number: "80" stores
                    // 80, while any text with a decimal separator ends in the error alert.
                    if (Int32.TryParse(result.Text.Replace(",","."), out int value_int)) { 
                        AppSettings.FixedRadar= value_int;
                        ctrFixedRadar.SpeedValue = AppSettings.FixedRadar.ToString();
                    }
                    else
                        UserDialogs.Instance.Alert(Resources.InvalidValue, Resources.Error);
                }
            });

            // The prompt opens on the main thread, and its OnAction callback runs when the user
            // closes it.
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Prompt(cfg);
            });

        }

        private void SetPercentageRadar_Tapped()
        {
            var cfg = new PromptConfig
            {
                Title = Resources.PercentageRadar + ":",
                Text = AppSettings.PercentageRadar.ToString(),
                InputType = Acr.UserDialogs.InputType.Number
            };

            cfg.OnAction = new Action<PromptResult>((result) =>
            {
                if (result.Ok)
                {
                    // There is no range check, so any integer is stored and shown, e.g. "150"
                    // gives 150%.
                    if (Int32.TryParse(result.Text.Replace(",", "."), out int value_int))
                    {
                        AppSettings.PercentageRadar = value_int;
                        ctrPercentageRadar.SpeedValue = AppSettings.PercentageRadar.ToString() + "%";
                    }
                    else
                        UserDialogs.Instance.Alert(Resources.InvalidValue, Resources.Error);
                }
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Prompt(cfg);
            });

        }
    }
}
