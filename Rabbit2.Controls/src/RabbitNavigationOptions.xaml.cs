/*
 * Turns taps on five navigation options of this XAML view into parameterless events that a hosting
 * page can subscribe to.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rabbit2.Resources;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitNavigationOptions : ContentView
    {
      
        public event OnTapped OnTripTappedEvent;
        public event OnTapped OnRegNumbersTappedEvent;
        public event OnTapped OnRegGaugesTappedEvent;
        public event OnTapped OnRoadBookTappedEvent;
        public event OnTapped OnTablasTappedEvent;

        public RabbitNavigationOptions()
        {
            // Loads the compiled XAML layout, so the view's elements exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Each handler discards sender and arguments; with no subscriber the null-conditional
        /// invoke does nothing.
        /// </summary>
        public void Trip_Tapped(object sender, EventArgs e) { OnTripTappedEvent?.Invoke(); }
        public void RegNumbers_Tapped(object sender, EventArgs e) { OnRegNumbersTappedEvent?.Invoke(); }
        public void RegGauges_Tapped(object sender, EventArgs e) { OnRegGaugesTappedEvent?.Invoke(); }
        public void RoadBook_Tapped(object sender, EventArgs e) { OnRoadBookTappedEvent?.Invoke(); }
        public void Tablas_Tapped(object sender, EventArgs e) { OnTablasTappedEvent?.Invoke(); }

        /// <summary>
        /// Subscribers learn only which option was tapped, since the delegate passes no data.
        /// </summary>
        public delegate void OnTapped();
    }
}
