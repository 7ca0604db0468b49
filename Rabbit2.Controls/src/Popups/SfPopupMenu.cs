/*
 * Shows a popup menu with no header and one bordered button per string in the given array, stacked
 * vertically. Tapping a button closes the popup and hands that button's text to the callback, both
 * on the main thread. The constructor posts the popup view settings to the main thread; opening
 * the popup is left to the base class's Show.
 */
using Microsoft.AppCenter.Analytics;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using SoundService = Rabbit2.Services.SoundService;
using Microsoft.AppCenter.Crashes;


namespace Rabbit2.Controls.Popups
{
    public class SfPopupMenu : SfPopupLayout
    {
        


        public delegate void OnSfPopupMenuClick(string text);

        public SfPopupMenu(string[] texts, OnSfPopupMenuClick clickCallback)
        {
            // string.Join throws on a null array, before any popup setup happens.
            Analytics.TrackEvent($"SfPopupMenu.constructor({string.Join(',',texts)}) - Start...");

            DataTemplate tmplView = new DataTemplate(() =>
            {
                StackLayout popupMenu = new StackLayout();
                popupMenu.BackgroundColor = Color.White;
                popupMenu.Padding = new Thickness(0, 5, 0, 5);


                foreach (string text in texts)
                {
                    Button btnText = new Button();
                    btnText.Text = text;
                    btnText.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                    btnText.Margin = new Thickness(10, 5, 10, 5);
                    btnText.BackgroundColor = Color.Transparent;
                    btnText.CornerRadius = 10;
                    btnText.BorderWidth = 3;
                    btnText.BorderColor = Color.FromHex("1468A8");
                    btnText.Clicked += (s, e) =>
                    {
                        // The text is read from the tapped button, so duplicate entries pass the
                        // same string and the callback cannot tell them apart.
                        string capturedText = ((Button)s).Text;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.IsOpen = false;
                            clickCallback.Invoke(capturedText);
                        });
                    };

                    popupMenu.Children.Add(btnText);
                }

                return popupMenu;
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                PopupView.AnimationMode = AnimationMode.SlideOnTop;
                PopupView.ShowHeader = false;
                PopupView.ShowFooter = false;
                PopupView.AutoSizeMode = AutoSizeMode.Height;
                PopupView.ContentTemplate = tmplView;
                Analytics.TrackEvent("SfPopupMenu().constructor - DONE!");
            });
        }

    }
}
