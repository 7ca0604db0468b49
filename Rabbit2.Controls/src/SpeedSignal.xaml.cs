/*
 * A view that shows a speed text in a label and forwards taps on it to subscribers through a
 * parameterless event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeedSignal : ContentView
    {
        public event OnTapped SpeedSignalTapped;

        public double FontSize
        {
            get { return lblSpeed.FontSize; }
            // Setters queue the change on the main thread, so a get right after a set may still
            // return the old label value.
            set { Device.BeginInvokeOnMainThread(() => { lblSpeed.FontSize = value; }); }
        }

        public string SpeedValue
        {
            get { return lblSpeed.Text; }
            set { Device.BeginInvokeOnMainThread(() => { lblSpeed.Text = value; }); }
        }

        public SpeedSignal()
        {
            InitializeComponent();
        }

        void SpeedSignal_Tapped(object sender, EventArgs e)
        {
            // Handle the tap
            SpeedSignalTapped?.Invoke();
        }

        public delegate void OnTapped();
    }
}
