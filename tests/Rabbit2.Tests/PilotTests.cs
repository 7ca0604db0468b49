/*
 * Runs the pilot link over loopback UDP in both roles: the first test owns a co-driver server and
 * reads the messages it prints, and the other tests connect the app as pilot and feed it co-driver
 * datagrams. Each test saves the shared singletons and settings it changes and restores them in
 * finally, because later tests see the same instances. Every check polls through WaitFor, since
 * the server and client work on threads of their own.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Rabbit2.Services;
using Rabbit2.Services.Models;
using Rabbit2.Services.Odometers;
using Xunit;

namespace Rabbit2.Tests
{
    /// <summary>
    /// Both sides of the pilot link bind UDP 7532, so each test plays the other side with a socket
    /// of its own; the co-driver's messages are read where the host's BLE server prints them.
    /// </summary>
    public class PilotTests
    {
        /// <summary>
        /// Target of every Send: the pilot port on loopback, where the server under test or the
        /// app's own server listens.
        /// </summary>
        static readonly IPEndPoint Port7532 = new IPEndPoint(IPAddress.Loopback, RabbitPilotServer.RabbitPilotUdpPort);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; StartServices
        /// creates only the services still missing.
        /// </summary>
        public PilotTests()
        {
            TestHost.StartServices();
        }

        /// <summary>
        /// Polls every 20 ms and fails the test with "timed out" once 8 s have passed without the
        /// condition holding.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(8);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Counts printed lines such as "notify 73|"; Regex.Escape keeps '.', '|' and '+' literal.
        /// </summary>
        static int Count(string output, string text) => Regex.Matches(output, Regex.Escape("notify " + text)).Count;

        /// <summary>
        /// One call sends one datagram, so several messages joined by '|' arrive together.
        /// </summary>
        static void Send(UdpClient udp, string text) => udp.Send(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetByteCount(text), Port7532);

        [Fact]
        public void CoDriverSendsEachChangedValueOnceAndAllAgainToANewClient()
        {
            // Saved here and put back in finally, since settings and Console.Out are shared with
            // later tests.
            var (page, work10m, fast, stdout) = (AppSettings.NavigationPage, AppSettings.Work10m, AppSettings.FastRabbitPilot, Console.Out);
            var (output, server) = (new StringWriter(), (RabbitPilotServer)null);
            // The server prints from its own threads; Text locks the same wrapper so a read does
            // not overlap a write.
            var writer = TextWriter.Synchronized(output);
            string Text() { lock (writer) return output.ToString(); }
            var (reg, trip) = (StageNavigationService.Instance.RegularityData, StageNavigationService.Instance.OdoTrip);
            try
            {
                Console.SetOut(writer);
                AppSettings.NavigationPage = "";
                AppSettings.Work10m = false;
                AppSettings.FastRabbitPilot = true;
                // A fresh server: connecting as pilot stops the shared one, and a stopped one stays so.
                RabbitPilotServer.Instance?.Stop();
                RabbitPilotServer.Instance = null;
                server = new RabbitPilotServer();
                // Values set before the server has started could go out before the output is
                // captured.
                WaitFor(() => Text().Contains("[ble server] start"));
                reg.Chronometer = TimeSpan.FromSeconds(-65);
                trip.SetKm(12.3456m);
                trip.Speed = 87.4m;
                reg.TimeToIdeal = 5.67m;
                reg.SubStageText = "Avg 45,5";
                reg.NextReference = null;
                reg.ActualReference = new Reference { Number = 3 };
                reg.KmRegressiveSubStage = 0.35m;
                reg.KmRegressiveReference = 1.2m;
                // Traced from the values above: 12.3456 km gives 12.346 and speed 87.4 gives 87;
                // 5.67 gives 5.7; reference 3 gives 3; regressives 0.35 and 1.2 get three
                // decimals. The leading digit is the message type.
                var sent = new[] { "112.346;87|", "55.7|", "73|", "20.350;1.200|" };
                // Type 0 carries the time of day and the chronometer, here -65 s printed as
                // -00:01:05.
                WaitFor(() => sent.All(m => Count(Text(), m) > 0) && Regex.IsMatch(Text(), @"notify 0\d\d:\d\d:\d\d;-00:01:05\|"));

                // The same text is not sent again, while the sub-stage text is, once, 2 s later.
                reg.TimeToIdeal = 5.71m;
                // 5.71 still rounds to 5.7, so only the repeated sub-stage text is awaited.
                WaitFor(() => Count(Text(), "6Avg 45,5|") >= 2);
                // Exactly one copy of each proves that unchanged values were not resent.
                Assert.All(sent, m => Assert.Equal(1, Count(Text(), m)));
                // Within 2 s of the ideal, two decimals.
                reg.TimeToIdeal = 1.234m;
                // 1.234 is within 2 s, so it goes out as 1.23 rather than 1.2.
                WaitFor(() => Count(Text(), "51.23|") == 1);

                // An XXX reference is hidden: no number, regressives 0.
                reg.NextReference = new Reference { RefXXX = true };
                reg.ActualReference = new Reference { Number = 4 };
                reg.KmRegressiveSubStage = 0.4m;
                WaitFor(() => Count(Text(), "20;0|") > 0);

                AppSettings.NavigationPage = "NavigationTablas";
                reg.TablaTime = "T2 +1.5";
                WaitFor(() => Count(Text(), "4T2 +1.5|") > 0);

                AppSettings.NavigationPage = "NavigationTrip";
                OdoTripsServices.Instance.OdoTrip1.SetKm(3.25m);
                OdoTripsServices.Instance.OdoTrip2.SetKm(7.5m);
                WaitFor(() => Regex.IsMatch(Text(), @"notify 83\.250;\d+;\d+\|") && Regex.IsMatch(Text(), @"notify 97\.500;\d+;\d+\|"));
                // Reference 4 was set together with the XXX reference, and its number never went
                // out.
                Assert.Equal(0, Count(Text(), "74|"));

                // The server sends to port 7532 of the new client's address, here its own: it
                // gets its own messages as new clients from then on, so this comes last.
                AppSettings.NavigationPage = "";
                // Any datagram from an unknown address counts as a new client, and the server
                // sends the current values again; the second copies prove that.
                using (var display = new UdpClient())
                    Send(display, "x");
                WaitFor(() => new[] { "51.23|", "73|", "20;0|" }.All(m => Count(Text(), m) >= 2));
            }
            finally
            {
                // Stopping frees the port for the tests that follow.
                server?.Stop();
                Console.SetOut(stdout);
                AppSettings.NavigationPage = page;
                AppSettings.Work10m = work10m;
                AppSettings.FastRabbitPilot = fast;
            }
        }

        /// <summary>
        /// Connects a fresh client (closed at the end: the shared one keeps port 7532) as the selected
        /// odometer to the test as co-driver, while, as in the app, a server of its own holds the port.
        /// </summary>
        static void AsPilot(Action<UdpClient, RabbitPilotClient> test)
        {
            // The shared client and the selected odometer are restored in finally, so other tests
            // keep the app's own client.
            var services = OdometersService.Instance;
            var (shared, selected) = (services.RabbitPilotClient, services.SelectedOdometer.Id);
            var client = services.RabbitPilotClient = new RabbitPilotClient(services.OdometerViewRabbitPilotClient);
            using var codriver = new UdpClient();
            RabbitPilotServer.Instance?.Stop();
            RabbitPilotServer.Instance = null;
            new RabbitPilotServer();
            try
            {
                services.SelectOdometer("RabbitPilot");
                // Connect blocks until the link is up, so it runs on its own thread while this
                // loop sends datagrams.
                var connecting = Task.Factory.StartNew(() => client.Connect("IP: 127.0.0.1"), TaskCreationOptions.LongRunning);
                while (!connecting.IsCompleted)
                {
                    // Not before the client has the port: any datagram is a new client to the server.
                    if (client.ConnectionStatus == ConnectionStatus.Connecting)
                        Send(codriver, "|");
                    Thread.Sleep(100);
                }
                // Rethrows any exception from Connect, so a failed connection fails the test here.
                connecting.Wait();
                Assert.True(AppSettings.IsConnectedAsPilot);
                test(codriver, client);
            }
            finally
            {
                // In finally so the port is released even when the test body fails.
                client.Disconnect();
                client.Dispose();
                services.RabbitPilotClient = shared;
                services.SelectOdometer(selected);
            }
            Assert.False(AppSettings.IsConnectedAsPilot);
            // The receive that the closed socket ends does not bring the link back.
            Thread.Sleep(200);
            Assert.Equal(ConnectionStatus.NotConnected, client.ConnectionStatus);
        }

        [Fact]
        public void PilotMirrorsEachMessageTypeAndSkipsAMalformedOne()
        {
            var nav = StageNavigationService.Instance;
            var (stage, stderr, errors) = (nav.StageNavigator.Stage, Console.Error, new StringWriter());
            var errorWriter = TextWriter.Synchronized(errors);
            var ref3 = new Reference { Number = 3 };
            // A stage holding reference 3, so message "73" resolves to this very object.
            nav.StageNavigator.Stage = new Stage<SubStageEditorModel> { Name = "Pilot" };
            nav.StageNavigator.Stage.References.Add(ref3);
            try
            {
                AsPilot((codriver, client) =>
                {
                    var (reg, trip1, trip2) = (nav.RegularityData, OdoTripsServices.Instance.OdoTrip1, OdoTripsServices.Instance.OdoTrip2);
                    // The trip messages (8 and 9) come first; the later type-1 message sets trip 1
                    // to 12.345 km and 87, which the asserts below expect, while trip 2 keeps 6,
                    // 61 and 56.
                    Send(codriver, "|812.000;60;55|96.000;61;56|112.345;87|6Avg 45,5 km/h|012:34:56;-00:01:05|51.23|4T1|73|20.350;1.250|");
                    // 1.25 comes from the last message in the datagram.
                    WaitFor(() => reg.KmRegressiveReference == 1.25m);
                    Assert.Equal(new TimeSpan(12, 34, 56), DateTimeService.PilotTime);
                    Assert.Equal(TimeSpan.FromSeconds(-65), reg.Chronometer);
                    Assert.Equal((12.345m, 87m), (client.PilotOdometer.Km, client.PilotOdometer.Speed));
                    Assert.Equal((12.345m, 87m, 45.5m), (trip1.Km, trip1.Speed, nav.OdoTrip.Average));
                    Assert.Equal((6m, 61m, 56m), (trip2.Km, trip2.Speed, trip2.Average));
                    Assert.Equal((1.23m, "T1", "Avg 45,5 km/h", ref3, 0.35m), (reg.TimeToIdeal, reg.TablaTime, reg.SubStageText, reg.ActualReference, reg.KmRegressiveSubStage));

                    // A malformed message is logged and skipped; the link goes on with the next ones.
                    Console.SetError(errorWriter);
                    // "1abc;def" fails to parse and is logged, while "5-2.5" in the same datagram
                    // still applies.
                    Send(codriver, "1abc;def|5-2.5|");
                    Send(codriver, "7|012:00:01;00:00:01|");
                    // The time from the second datagram shows that the link outlived the bad
                    // message.
                    WaitFor(() => DateTimeService.PilotTime == new TimeSpan(12, 0, 1));
                    lock (errorWriter)
                        Assert.Contains("Error parsing message {msgObj=1abc;def}", errors.ToString());
                    Assert.Equal(-2.5m, reg.TimeToIdeal);
                    Assert.Null(reg.ActualReference);
                    // Unchanged, because the malformed type-1 message set nothing.
                    Assert.Equal(12.345m, trip1.Km);
                });
            }
            finally
            {
                Console.SetError(stderr);
                nav.StageNavigator.Stage = stage;
            }
        }

        [Fact]
        public void AsPilotNoTimeLogsAreWrittenAndNoRegularityIsComputed()
        {
            var nav = StageNavigationService.Instance;
            var (stage, sub, inFin, saveLogs) = (nav.StageNavigator.Stage, nav.StageNavigator.SubStageActual, nav.StageNavigator.InFin, AppSettings.SaveLogs);
            MainService.InitDbs(TestHost.Home);
            // A unique stage name, so the log query below sees only this test's logs.
            var name = "PilotLogs" + Guid.NewGuid().ToString("N");
            // Started one hour ago, so a chronometer computed locally would exceed 59 minutes.
            nav.StageNavigator.Stage = new Stage<SubStageEditorModel> { Name = name, StartTime = DateTimeService.Now.AddHours(-1) };
            nav.StageNavigator.SubStageActual = new SubStageExtended { Type = SubStageType.Speed };
            nav.StageNavigator.InFin = false;
            AppSettings.SaveLogs = true;
            nav.OdoTrip.SetKm(2m);
            try
            {
                AsPilot((codriver, client) =>
                {
                    Send(codriver, "|000:00:00;00:10:00|");
                    // As pilot, the chronometer is the co-driver's 10 minutes.
                    WaitFor(() => nav.RegularityData.Chronometer == TimeSpan.FromMinutes(10));
                    MainService.AddNewLog(false, null, 0);
                    MainService.AddNewLog(true, "Ckm +10", 10);
                    nav.UpdateChronometer();
                    // Neither log calls nor UpdateChronometer replace the co-driver's value while
                    // connected as pilot.
                    Assert.Equal(TimeSpan.FromMinutes(10), nav.RegularityData.Chronometer);
                });
                MainService.AddNewLog(true, "Ckm +10", 10);
                WaitFor(() => MainService.LogsDb.GetLogs(name).Result.Count > 0);
                // Exactly one log: the two added as pilot were not written.
                Assert.Single(MainService.LogsDb.GetLogs(name).Result);
                nav.UpdateChronometer();
                // Once disconnected, the chronometer is computed from the stage start again.
                Assert.True(nav.RegularityData.Chronometer > TimeSpan.FromMinutes(59));
            }
            finally
            {
                nav.StageNavigator.Stage = stage;
                nav.StageNavigator.SubStageActual = sub;
                nav.StageNavigator.InFin = inFin;
                AppSettings.SaveLogs = saveLogs;
            }
        }
    }
}
