/*
 * Tests OdometersService with inputs fed from outside: a replayed GPS track, pulse and button
 * messages from a loopback TCP box, calibration over a known distance, selection by id and the
 * connection check. Box plays the hardware end of the link and connects the service's RabbitTest
 * odometer to it. Each test saves the settings, R values, handlers and selection it touches and
 * puts them back in finally, because the services are shared singletons.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Rabbit2.Services;
using Rabbit2.Services.Odometers;
using Xamarin.Forms;
using Xunit;
using R = Rabbit2.Resources.Texts;

namespace Rabbit2.Tests
{
    public class OdometerTests
    {
        readonly OdometersService odo;

        public OdometerTests()
        {
            TestHost.StartServices();
            odo = OdometersService.Instance;
        }

        /// <summary>
        /// Unlike a plain wait, this fails the test with "timed out" once the deadline passes. It
        /// checks every 20 ms.
        /// </summary>
        static void Until(Func<bool> done, double seconds = 5)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>The box's end of the TCP link, with the service's Rabbit Connect odometer connected to it.</summary>
        sealed class Box : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, RabbitBoxOdometer.RabbitBoxTcpPort);
            readonly TcpClient client;

            /// <summary>
            /// The listener must be listening before ConnectBoxTcp is called, and the accept then
            /// returns the odometer's connection.
            /// </summary>
            public Box()
            {
                // The port may still be closing from an earlier link.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                OdometersService.Instance.RabbitTestOdometer.ConnectBoxTcp("127.0.0.1");
                client = listener.AcceptTcpClient();
            }

            public void Send(string text)
            {
                var data = Encoding.ASCII.GetBytes(text);
                client.GetStream().Write(data, 0, data.Length);
            }

            /// <summary>
            /// The odometer is disconnected before the socket closes and the listener stops.
            /// </summary>
            public void Dispose()
            {
                OdometersService.Instance.RabbitTestOdometer.Disconnect();
                client.Dispose();
                listener.Stop();
            }
        }

        /// <summary>
        /// Fixes are counted by a handler added on the main thread, together with the restart that
        /// loads the track.
        /// </summary>
        [Fact]
        public void GpsTrackMovesKmhAndMphOdometersOnlyForFixesAtMinimumSpeed()
        {
            var gps = GpsService.Instance;
            var kmh = odo.OdometerViewGpsKmh;
            var mph = odo.OdometerViewGpsMph;
            float minSpeed = AppSettings.MinGpsSpeedToCountDistance;
            string oldTrack = Environment.GetEnvironmentVariable("RABBIT2_GPS_TRACK");
            string track = Path.Combine(TestHost.Home, "odometer-track.csv");
            // Fixes 0.009° of latitude (1000.75 m) apart; only the second is fast enough to count.
            File.WriteAllLines(track, new[] { "40.000,-3.7,1,0", "40.009,-3.7,60,0", "40.018,-3.7,4,0" });
            int fixes = 0;
            EventHandler<Rabbit2.Services.Models.GpsPositon> onFix = (s, e) => fixes++;
            decimal kmh0 = kmh.Km, mph0 = mph.Km;
            try
            {
                AppSettings.MinGpsSpeedToCountDistance = 5;
                Environment.SetEnvironmentVariable("RABBIT2_GPS_TRACK", track);
                Device.BeginInvokeOnMainThread(() =>
                {
                    gps.PositonChanged += onFix;
                    gps.Stop();
                    gps.StartLocationUpdates();
                });
                Until(() => fixes == 3, 6);

                // One 0.009° step of latitude on a 6371 km sphere is about 1000.75 m. Each view
                // adds metres × R / 1000 km, compared to 4 decimals.
                double metres = 0.009 * Math.PI / 180 * 6371000;
                Assert.Equal((double)kmh0 + metres * (double)kmh.R / 1000, (double)kmh.Km, 4);
                Assert.Equal((double)mph0 + metres * (double)mph.R / 1000, (double)mph.Km, 4);
            }
            finally
            {
                gps.PositonChanged -= onFix;
                AppSettings.MinGpsSpeedToCountDistance = minSpeed;
                Environment.SetEnvironmentVariable("RABBIT2_GPS_TRACK", oldTrack);
            }
        }

        /// <summary>
        /// Pulse messages are counted through the average view's update event and the button
        /// through OnBoxMessage.
        /// </summary>
        [Fact]
        public void BoxPulsesGiveSensorAndAverageKmAndSpeedButtonsReachTheServiceAndNoBoxFails()
        {
            var s1 = odo.OdometerViewRabbitTestS1;
            var s2 = odo.OdometerViewRabbitTestS2;
            var avg = odo.OdometerViewRabbitTestAverage;
            decimal r1 = s1.R, r2 = s2.R;
            var mode = AppSettings.WheelsMonitorMode;
            MessageTypes? button = null;
            int averaged = 0;
            EventHandler<MessageTypes> onButton = (s, e) => button = e;
            EventHandler<OdoDataUpdatedEventArgs> onAverage = (s, e) => averaged++;
            odo.OnBoxMessage += onButton;
            avg.OnDataUpdated += onAverage;
            try
            {
                AppSettings.WheelsMonitorMode = WheelsMonitorModes.Disabled;
                s1.R = 1.25m;
                s2.R = 1.5m;
                decimal km1 = s1.Km, km2 = s2.Km;
                using (var box = new Box())
                {
                    Assert.Equal(ConnectionStatus.Connected, odo.RabbitTestOdometer.ConnectionStatus);
                    // A message may arrive split over reads, and line breaks are ignored.
                    box.Send("0;10;12;500|0;20;");
                    box.Send("40;1000|\r\n8|");
                    Until(() => averaged == 2 && button != null);
                }
                Assert.Equal(km1 + 0.0375m, s1.Km);   // 30 pulses of 1.25 m
                Assert.Equal(km2 + 0.078m, s2.Km);    // 52 pulses of 1.5 m
                Assert.Equal(90m, s1.Speed);          // 25 m in 1000 ms
                Assert.Equal(216m, s2.Speed);         // 60 m in 1000 ms
                Assert.Equal((s1.Km + s2.Km) / 2, avg.Km);
                // The average speed is (90 + 216) / 2.
                Assert.Equal(153m, avg.Speed);
                // The lone "8|" message is reported as the Ckm button.
                Assert.Equal(MessageTypes.Ckm, button);

                // With no listener left, connecting throws ApplicationException and sets the
                // status to not connected.
                Assert.Throws<ApplicationException>(() => odo.RabbitTestOdometer.ConnectBoxTcp("127.0.0.1", 1));
                Assert.Equal(ConnectionStatus.NotConnected, odo.RabbitTestOdometer.ConnectionStatus);
                Assert.Equal(R.NotConnected, s1.Status);
            }
            finally
            {
                odo.OnBoxMessage -= onButton;
                avg.OnDataUpdated -= onAverage;
                s1.R = r1;
                s2.R = r2;
                AppSettings.WheelsMonitorMode = mode;
            }
        }

        [Fact]
        public void CalibrationOverAKnownDistanceSetsSavesAndRecordsRAndFineTuneScalesEveryR()
        {
            var s1 = odo.OdometerViewRabbitTestS1;
            var s2 = odo.OdometerViewRabbitTestS2;
            var kmh = odo.OdometerViewGpsKmh;
            // Every odometer's R is saved because fine tune changes them all.
            var rs = odo.OdometersList.Select(o => (o, o.R)).ToList();
            var mode = AppSettings.WheelsMonitorMode;
            try
            {
                AppSettings.WheelsMonitorMode = WheelsMonitorModes.Disabled;
                using (var box = new Box())
                {
                    odo.CalibartionStart();
                    // Pulses are counted from here so the wait ends exactly when all 125 of sensor
                    // 2's have arrived.
                    decimal p2 = s2.PulsesTotal;
                    box.Send("0;80;125;1000|");
                    Until(() => s2.PulsesTotal == p2 + 125);
                }
                // Ending calibration with 0.1 km sets each R to 100 m over the pulses counted
                // since the start: 100 / 80 = 1.25, 100 / 125 = 0.8.
                odo.CalibartionEnd(0.1m);

                // 100 m over 80 and 125 pulses; the GPS view had no pulses, so only its Km is set.
                Assert.Equal(1.25m, s1.R);
                Assert.Equal(0.8m, s2.R);
                Assert.Equal(0.1m, s1.Km);
                Assert.Equal(rs.Single(x => x.o == kmh).R, kmh.R);
                Assert.Equal(0.1m, kmh.Km);
                Assert.Equal(1.25m, AppSettings.RRabbitTestS1);
                Assert.Equal(0.8m, AppSettings.RRabbitTestS2);
                // The calibration is stored in AppSettings and as a history entry named with CAL.
                var log = odo.CalibrationHistory.logs.Last();
                Assert.StartsWith("CAL", log.Name);
                Assert.Equal(1.25m, log.R_RT_S1);
                Assert.Equal(0.8m, log.R_RT_S2);

                // A fine tune of 0 adds no history entry.
                odo.SetFineTune(0m);
                Assert.Same(log, odo.CalibrationHistory.logs.Last());
                var calibrated = odo.OdometersList.Select(o => (o, o.R)).ToList();
                odo.SetFineTune(0.01m);
                // 0.01 scales every R by 1.01, so 1.25 becomes 1.2625. The new values are saved
                // and logged under the fine-tune symbol.
                Assert.All(calibrated, x => Assert.Equal(x.R * 1.01m, x.o.R));
                Assert.Equal(1.2625m, AppSettings.RRabbitTestS1);
                Assert.Equal(kmh.R, AppSettings.RGpsKm);
                Assert.StartsWith(R.FineTuneSymbol, odo.CalibrationHistory.logs.Last().Name);
            }
            finally
            {
                foreach (var x in rs) x.o.R = x.R;
                AppSettings.WheelsMonitorMode = mode;
            }
        }

        [Fact]
        public void SelectOdometerSwitchesTheSelectionAndAnUnknownIdThrowsLeavingIt()
        {
            string selected = odo.SelectedOdometer.Id;
            // The target is whichever GPS odometer is not selected, so the change is real.
            string other = selected == "GpsMph" ? "GpsKmh" : "GpsMph";
            Odometer changed = null;
            EventHandler<Odometer> onChanged = (s, e) => changed = e;
            odo.SelectedOdometerChanged += onChanged;
            try
            {
                odo.SelectOdometer(other);
                Assert.Equal(other, odo.SelectedOdometer.Id);
                Assert.Same(odo.SelectedOdometer, changed);
                Assert.Equal(other, AppSettings.SelectedOdometerId);

                // An unknown id throws, and both the selection and the setting stay on the last
                // valid choice.
                Assert.Throws<InvalidOperationException>(() => odo.SelectOdometer("NoSuchOdometer"));
                Assert.Equal(other, odo.SelectedOdometer.Id);
                Assert.Equal(other, AppSettings.SelectedOdometerId);
            }
            finally
            {
                odo.SelectedOdometerChanged -= onChanged;
                odo.SelectOdometer(selected);
            }
        }

        [Fact]
        public void ConnectionIsOkWithPulsesWaitingDataAfterFiveSecondsWithoutAndNotConnectedWhenDropped()
        {
            string selected = odo.SelectedOdometer.Id;
            var s1 = odo.OdometerViewRabbitTestS1;
            // Called by the app's connection timer; internal to the services.
            var check = typeof(OdometersService).GetMethod("CheckConnection", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                odo.SelectOdometer("RabbitTestS1");
                using (var box = new Box())
                {
                    var sent = DateTime.Now;
                    box.Send("0;1;1;1000|");
                    // Waits until the pulse has been recorded so CheckConnection sees a recent
                    // one.
                    Until(() => s1.LastPulseUpdate >= sent);
                    check.Invoke(odo, null);
                    Assert.True(odo.IsConnected);
                    Assert.Equal("RabbitTest: OK", odo.IsConnectedMessage);

                    // After 5 s or more without pulses the check reports waiting data, so the loop
                    // allows 7 s.
                    Until(() => { check.Invoke(odo, null); return !odo.IsConnected; }, 7);
                    Assert.Equal("RabbitTest: " + R.WaitingData, odo.IsConnectedMessage);
                    Assert.True(DateTime.Now - s1.LastPulseUpdate >= TimeSpan.FromSeconds(5));
                }
                // Once the box is disposed the link is gone, and the check reports not connected.
                check.Invoke(odo, null);
                Assert.Equal("RabbitTest: " + R.NotConnected, odo.IsConnectedMessage);
            }
            finally
            {
                odo.SelectOdometer(selected);
            }
        }
    }
}
