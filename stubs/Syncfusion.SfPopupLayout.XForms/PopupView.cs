// Stand-in for the Syncfusion SfPopupLayout package: the popup's own view and the settings it is built from.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : ContentView
    {
        public AnimationMode AnimationMode { get; set; }

        public bool ShowHeader { get; set; }

        public string HeaderTitle { get; set; }

        public bool ShowFooter { get; set; }

        public AutoSizeMode AutoSizeMode { get; set; }

        public DataTemplate ContentTemplate { get; set; }

        /// <summary>
        /// Header title, a new view from ContentTemplate, and a footer whose button closes the popup.
        /// </summary>
        internal void Build(SfPopupLayout popup)
        {
            var layout = new StackLayout { Spacing = 0 };
            if (ShowHeader)
                layout.Children.Add(new Label { Text = HeaderTitle, HorizontalTextAlignment = TextAlignment.Center });
            if (ContentTemplate != null)
                layout.Children.Add((View)ContentTemplate.CreateContent());
            if (ShowFooter)
            {
                var btnClose = new Button { Text = "OK" };
                btnClose.Clicked += (s, e) => popup.IsOpen = false;
                layout.Children.Add(btnClose);
            }
            Content = layout;
        }
    }

    /// <summary>
    /// How the popup comes in; there is no animation here, the value is only kept.
    /// </summary>
    public enum AnimationMode
    {
        SlideOnTop,
        SlideOnLeft,
        SlideOnBottom
    }

    /// <summary>
    /// Which side follows the content; the StackLayout already takes the content's height.
    /// </summary>
    public enum AutoSizeMode
    {
        Height
    }
}
