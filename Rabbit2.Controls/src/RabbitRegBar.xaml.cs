/*
 * Shows a signed time value as a red bar when it is negative or a green bar when it is positive,
 * each growing to at most half the width of layoutBars. OnSizeAllocated keeps both bars as tall as
 * layoutBars, and SetBarSize sets their widths from layoutBars.Width, so it relies on layoutBars
 * having been laid out.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rabbit2.Resources;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RabbitRegBar : ContentView
    {
        /// <summary>
        /// Last size whose heights were applied; it is stored only once layoutBars has a positive
        /// height, so an early pass is retried on the next allocation.
        /// </summary>
        double width;
        double height;

        public RabbitRegBar()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                if (layoutBars != null && layoutBars.Height > 0)
                {
                    this.width = width;
                    this.height = height;
                    barRed.HeightRequest = layoutBars.Height;
                    barGreen.HeightRequest = layoutBars.Height;
                }
            }
        }

        public void SetBarSize(decimal timeToIdeal)
        {
            double redFraction = 0.0;
            double greenFraction = 0.0;

            if (timeToIdeal < 0) // Negative
            {
                // Values in [-2, 0) scale linearly, e.g. -1 gives redFraction 0.5, and anything
                // below -2 clamps to 1.
                if (timeToIdeal >= -2m)
                {
                    redFraction = (double)(timeToIdeal / 2m) * -1.0;
                    greenFraction = 0.0;
                }
                else
                {
                    redFraction = 1.0;
                    greenFraction = 0.0;
                }
            }
            else if (timeToIdeal > 0)
            {
                if (timeToIdeal <= 2m)
                {
                    redFraction = 0.0;
                    greenFraction = (double)(timeToIdeal / 2m);
                }
                else
                {
                    redFraction = 0.0;
                    greenFraction = 1.0;
                }
            }

            // With a width of 300 and a timeToIdeal of -1, red gets 150 × 0.5 = 75 and green gets
            // 0; zero leaves both bars at 0.
            barRed.WidthRequest = layoutBars.Width / 2.0 * redFraction;
            barGreen.WidthRequest = layoutBars.Width / 2.0 * greenFraction;
        }
    }
}
