using System;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Odometers;

namespace Rabbit2.Services
{
    /// <summary>
    /// Turns the box buttons and the screen's +/- buttons into the handlers a control has set, or,
    /// with no handler, into corrections of the navigation trip. The Btn values count units of the
    /// last shown digit: 1 m, or 10 m when Work10m is on.
    /// </summary>
    public class BoxButtonsService
    {
        public static BoxButtonsService Instance;

        private EventHandler onLap;
        private EventHandler onCkm;
        private EventHandler<int> onUpDown;

        public BoxButtonsService()
        {
            BoxButtonsService.Instance = this;

            if (OdometersService.Instance != null)
                OdometersService.Instance.OnBoxMessage += OdometersService_OnBoxMessage;
        }

        /// <summary>
        /// Each setter replaces the handler; null detaches it.
        /// </summary>
        public void SetOnLap(EventHandler handler)
        {
            onLap = handler;
        }

        public void SetOnCkm(EventHandler handler)
        {
            onCkm = handler;
        }

        public void SetOnUpDown(EventHandler<int> handler)
        {
            onUpDown = handler;
        }

        public void ClickedOnUp()
        {
            UpDown(AppSettings.Btn1UpValue);
        }

        public void ClickedOnDown()
        {
            UpDown(AppSettings.Btn1DownValue);
        }

        private void OdometersService_OnBoxMessage(object sender, MessageTypes e)
        {
            try
            {
                switch (e)
                {
                    case MessageTypes.Lap:
                        // Without a lap panel the trip asks for the value itself.
                        if (onLap != null)
                            onLap(this, EventArgs.Empty);
                        else
                            StageNavigationService.Instance?.OdoTrip.OpenLapDialog();
                        break;
                    case MessageTypes.Ckm:
                        onCkm?.Invoke(this, EventArgs.Empty);
                        break;
                    case MessageTypes.Up:
                        UpDown(AppSettings.Btn1UpValue);
                        break;
                    case MessageTypes.Down:
                        UpDown(AppSettings.Btn1DownValue);
                        break;
                    case MessageTypes.Up10:
                        UpDown(AppSettings.Btn10UpValue);
                        break;
                    case MessageTypes.Down10:
                        UpDown(AppSettings.Btn10DownValue);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }
        }

        /// <summary>
        /// An open lap panel gets the units to edit its value. Otherwise the trip moves, e.g. 10
        /// units are +0.010 km, or +0.100 km with Work10m, logged as "Btn +10" (or "Btn +100").
        /// </summary>
        private void UpDown(int units)
        {
            if (onUpDown != null)
            {
                onUpDown(this, units);
                return;
            }

            var odoTrip = StageNavigationService.Instance?.OdoTrip;
            if (odoTrip == null)
                return;

            // Applied as a lap from the current value, the way an undo is, so it is logged too.
            decimal km = odoTrip.LapStart();
            odoTrip.LapFinish(km + units * (AppSettings.Work10m ? 0.01m : 0.001m), "Btn");
        }
    }
}
