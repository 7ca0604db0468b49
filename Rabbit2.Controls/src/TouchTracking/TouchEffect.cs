using Xamarin.Forms;

namespace TouchTracking
{
    /// <summary>
    /// Shared part of the touch effect. The platform effect registered as
    /// "XamarinDocs.TouchEffect" reports each touch through OnTouchAction.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("XamarinDocs.TouchEffect")
        {
        }

        /// <summary>
        /// When true, the view keeps receiving a finger's moves after it leaves the view.
        /// </summary>
        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
