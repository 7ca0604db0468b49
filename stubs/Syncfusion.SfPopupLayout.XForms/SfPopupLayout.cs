// Stand-in for the Syncfusion SfPopupLayout package: a popup built from its PopupView's settings, opened by Show and closed by IsOpen = false.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>
    /// The popups of the app derive from this class and are never placed in a page themselves, so it
    /// is a plain class: the view that is shown is its PopupView. It has no member named Resources,
    /// so a derived class's own names are not hidden by one.
    /// </summary>
    public class SfPopupLayout
    {
        bool isOpen;

        /// <summary>
        /// The popups open now, in the order they opened, as the screen shows them over the page.
        /// </summary>
        public static readonly List<SfPopupLayout> Shown = new List<SfPopupLayout>();

        public PopupView PopupView { get; } = new PopupView();

        /// <summary>
        /// True builds the header, content and footer into PopupView; false clears them.
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (value == isOpen) return;
                isOpen = value;
                if (value) { PopupView.Build(this); Shown.Add(this); }
                else { PopupView.Content = null; Shown.Remove(this); }
            }
        }

        /// <summary>
        /// There is no frame around the popup here, so full screen and centred look the same.
        /// </summary>
        public void Show(bool isFullScreen = false)
        {
            IsOpen = true;
        }

        public void Show(double x, double y)
        {
            PopupView.TranslationX = x;
            PopupView.TranslationY = y;
            IsOpen = true;
        }
    }
}
