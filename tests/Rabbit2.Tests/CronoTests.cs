/*
 * Checks that GPS positions become queued record files, and that the send service posts them to a
 * local HTTP server and reacts to its answers. Position injects a position into GpsService and
 * returns the line expected from it; Queued polls the TalvaLioQueue folder until it holds that
 * many complete files. The constructor makes every test start unregistered, with an empty queue
 * and the GPS updates stopped, and Dispose restores the registration, the server address and the
 * GPS state. CronoServer takes a free loopback port, points AppSettings.ApiBackUrl at it and
 * records every request except /ping, so a test can choose the status it answers with and compare
 * what was sent.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Crono.Db;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Rabbit2.Tests
{
    public class CronoTests : IDisposable
    {
        /// <summary>
        /// Noon UTC today plus 250 ms, so the hundredths in each record's time read 25; every
        /// position adds one more second to it.
        /// </summary>
        static readonly DateTime Start = DateTime.UtcNow.Date.AddHours(12).AddMilliseconds(250);
        /// <summary>
        /// Shared by all tests and only ever increased, so record times never repeat within a run.
        /// </summary>
        static int seconds;

        /// <summary>
        /// Values of global settings this class changes, restored in Dispose.
        /// </summary>
        readonly bool registered;
        readonly string apiBackUrl;
        readonly bool gpsWasStarted;
        readonly string queue;

        public CronoTests()
        {
            TestHost.Init();
            registered = AppSettings.TalvaLioIsRegistered;
            apiBackUrl = AppSettings.ApiBackUrl;
            // Tests start unregistered, so positions queue nothing until a test registers.
            AppSettings.TalvaLioIsRegistered = false;
            // The static database and services are created once and reused by later tests.
            if (TalvaLioCronoService.CronoDb == null)
                TalvaLioCronoService.CronoDb = new CronoDb(TestHost.Home);
            if (GpsService.Instance == null)
                new GpsService();
            // The GPS receiver is set up on the main thread; it is stopped so that only the
            // test's positions come.
            Device.InvokeOnMainThreadAsync(() => { }).Wait();
            // Remembered so that Dispose restarts the GPS updates only if they were running
            // before.
            gpsWasStarted = GpsService.Instance.locator_LocationUpdates_IsStarted;
            if (gpsWasStarted)
                GpsService.Instance.Stop();
            if (TalvaLioCronoService.Instance == null)
                new TalvaLioCronoService();
            // The queue is emptied so each test counts only its own record files.
            queue = CrossSystemIO.Instance.PathCombineWithRootDir("TalvaLioQueue");
            foreach (var file in Directory.GetFiles(queue))
                File.Delete(file);
        }

        public void Dispose()
        {
            AppSettings.TalvaLioIsRegistered = registered;
            AppSettings.ApiBackUrl = apiBackUrl;
            if (gpsWasStarted && !GpsService.Instance.locator_LocationUpdates_IsStarted)
                GpsService.Instance.StartLocationUpdates();
        }

        /// <summary>
        /// A fix of 72 km/h, heading 270, accuracy 8.7 m; returns the record line it should give.
        /// </summary>
        static string Position(double latitude, double longitude)
        {
            // Each call takes the next second after Start.
            var utc = Start.AddSeconds(Interlocked.Increment(ref seconds));
            // The status is copied before the position is injected, because the record is expected
            // to carry the status as it stood at that moment.
            string status = new string(TalvaLioCronoService.AppStatus);
            GpsService.Instance.InjectGpsCoords(utc, latitude, longitude, 72, 270, 8.7);
            var local = utc.ToLocalTime();
            // Uses the invariant culture with the local time: coordinates with six decimals, the
            // date as ddMMyy, the time as HHmmssff, speed 72.0, accuracy 8.7 written as 8, heading
            // 270 and the status last.
            return string.Format(CultureInfo.InvariantCulture, "{0:f6},{1:f6},{2:ddMMyy},{2:HHmmssff},72.0,8,100,270,{3}", latitude, longitude, local, status);
        }

        /// <summary>
        /// Waits until the queue holds the given number of records, each written whole (every
        /// service subscribed to the GPS writes its record file), and returns them in time order.
        /// </summary>
        string[] Queued(int count)
        {
            string[] lines = null;
            // Files are read in name order, and an empty one has not been written yet, so polling
            // goes on; an IOException from a file deleted mid-read is caught in WaitFor.
            WaitFor(() => (lines = Directory.GetFiles(queue, "*.txt").OrderBy(f => f).Select(File.ReadAllText).ToArray()).Length == count && lines.All(line => line.Length > 0));
            return lines;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 10 seconds, then fails the test.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (IOException)
                {
                    // A record file was sent and deleted while it was read.
                }
                Thread.Sleep(20);
            }
            Assert.Fail("Timed out");
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a port; the listener is stopped at once so the port
            // can be taken by the server, or left closed so that nothing answers.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// The race-timing server: /ping answers 200, any other path the given status and text, and
        /// each of those requests' path, query and body is kept.
        /// </summary>
        sealed class CronoServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly ConcurrentQueue<string> Posts = new ConcurrentQueue<string>();

            public CronoServer(HttpStatusCode dataStatus, string dataAnswer)
            {
                // Changes the global server address; the test class's Dispose puts the old one
                // back.
                AppSettings.ApiBackUrl = "http://127.0.0.1:" + FreePort() + "/";
                listener.Prefixes.Add(AppSettings.ApiBackUrl);
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        // Only /ping is answered with 200 without being recorded.
                        bool ping = context.Request.Url.AbsolutePath == "/ping";
                        if (!ping)
                            Posts.Enqueue(context.Request.Url.PathAndQuery + "\n" + new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.StatusCode = ping ? 200 : (int)dataStatus;
                        var bytes = System.Text.Encoding.UTF8.GetBytes(ping ? "OK" : dataAnswer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        // Each send test starts a new service: its first send runs at once, the next only after a minute.

        [Fact]
        public void RegisteredRunQueuesRecordLinesAndSendsThemWithTheDeviceId()
        {
            // One checkpoint as JSON; it is sent inside the reply message as a JSON string escaped
            // by JsonConvert.ToString.
            string pcs = "[{\"Id\":7,\"Name\":\"PC7\",\"Latitude\":41.1,\"Longitude\":-8.6,\"RadioTolerance\":0.05}]";
            using (var server = new CronoServer(HttpStatusCode.OK, "[{\"Id\":1,\"MessageType\":1,\"Subject\":\"CpList\",\"Body\":" + Newtonsoft.Json.JsonConvert.ToString(pcs) + "}]"))
            {
                AppSettings.TalvaLioIsRegistered = true;
                // On a device whose calendar is not the Gregorian one too.
                var culture = CultureInfo.CurrentCulture;
                // th-TH uses the Thai Buddhist calendar, so a date formatted with it would have a
                // different year from the invariant-culture lines expected here.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                var lines = new[] { Position(41.123456, -8.654321), Position(41.123556, -8.654421), Position(-0.5, 0.25) };
                CultureInfo.CurrentCulture = culture;
                // All three lines are queued, each with its date written as in the invariant
                // culture.
                Assert.Equal(lines, Queued(3));

                // A new service sends at once; the queue then empties and the third status
                // character turns to K.
                var service = new TalvaLioCronoService();
                Queued(0);
                WaitFor(() => TalvaLioCronoService.AppStatus[2] == 'K');
                // Exactly one post is made, with the device id in the query and the three lines
                // joined by newlines in time order.
                Assert.Equal("/data?deviceId=" + AppSettings.TalvaLioDeviceId + "\n" + string.Join("\n", lines), Assert.Single(server.Posts));
                Assert.Equal("OK", service.sendStatusText);
                // The CpList message is stored, so the checkpoint database now holds PC7.
                Assert.Equal("PC7", Assert.Single(TalvaLioCronoService.CronoDb.GetPcs().Result).Name);
            }
        }

        [Fact]
        public void MethodNotAllowedAnswerUnregistersTheAppAndKeepsTheRecords()
        {
            using (var server = new CronoServer(HttpStatusCode.MethodNotAllowed, "Device not registered"))
            {
                AppSettings.TalvaLioIsRegistered = true;
                var line = Position(41.2, -8.5);
                Queued(1);

                new TalvaLioCronoService();
                // A 405 answer turns the registration off.
                WaitFor(() => !AppSettings.TalvaLioIsRegistered);
                Assert.Single(server.Posts);
                // The rejected record stays in the queue unchanged.
                Assert.Equal(new[] { line }, Queued(1));
            }
        }

        [Fact]
        public void UnreachableServerLeavesRecordsQueuedAndStatusWaiting()
        {
            // Nothing listens on this port, so the connection fails.
            AppSettings.ApiBackUrl = "http://127.0.0.1:" + FreePort() + "/";
            AppSettings.TalvaLioIsRegistered = true;
            var lines = new[] { Position(41.3, -8.4), Position(41.4, -8.3) };
            Queued(2);
            // Set to K first, so a change to W shows that the service changed it.
            TalvaLioCronoService.AppStatus[2] = 'K';

            var service = new TalvaLioCronoService();
            WaitFor(() => TalvaLioCronoService.AppStatus[2] == 'W');
            Assert.Equal(lines, Queued(2));
            // Both records stay queued, and the service counts them and reports that it is waiting
            // for the internet.
            Assert.Equal(2, service.QueueSize);
            Assert.Equal("Waiting Internet...", service.sendStatusText);
        }

        [Fact]
        public void UnregisteredAppQueuesNothing()
        {
            // This position arrives while the app is still unregistered, as set in the
            // constructor, and gives no file.
            Position(41.5, -8.2);
            AppSettings.TalvaLioIsRegistered = true;
            var registeredLine = Position(41.6, -8.1);
            Assert.Equal(new[] { registeredLine }, Queued(1));
        }
    }
}
