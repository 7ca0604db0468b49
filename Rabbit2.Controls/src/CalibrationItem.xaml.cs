/*
 * Shows one calibration log as a tappable row. The log-taking constructor stores the log, fills
 * every label with eight-decimal ratios, whitens the background for the "ACTUAL" entry and sets
 * the rabbit-test section's visibility from app settings; a tap hands the stored log to
 * subscribers.
 */
using Rabbit2.Services;
using Rabbit2.Services.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationItem : ContentView
    {
        public delegate void OnItemTapped(CalibrationLog log);
        public event OnItemTapped OnItemTappedEvent;

        private CalibrationLog log;

        /// <summary>
        /// Leaves log null, so a tap here raises the event with null.
        /// </summary>
        public CalibrationItem()
        {
            InitializeComponent();
        }

        public CalibrationItem(CalibrationLog log)
        {
            InitializeComponent();

            this.log = log;

            if (log.Name == "ACTUAL")
            {
                layoutBg.BackgroundColor = Color.White;
            }
            layoutRT.IsVisible = AppSettings.ShowRabbitTest;

            lblTitle.Text = log.Name;
            // "f8" gives fixed-point with eight decimals, e.g. 1.5 becomes "1.50000000".
            lblRB_S1.Text = log.R_RB_S1.ToString("f8");
            lblRB_S2.Text = log.R_RB_S2.ToString("f8");
            lblGPS_KM.Text = log.R_GPS_KM.ToString("f8");
            lblGPS_MPH.Text = log.R_GPS_MPH.ToString("f8");
            lblRT_S1.Text = log.R_RT_S1.ToString("f8");
            lblRT_S2.Text = log.R_RT_S2.ToString("f8");
        }

        public void Item_Tapped(object sender, EventArgs e)
        {
            // Without subscribers the null-conditional call does nothing.
            OnItemTappedEvent?.Invoke(log);
        }
    }
}
