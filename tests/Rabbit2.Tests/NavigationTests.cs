/*
 * Tests stage navigation against the shared singleton services, driving them the way the app's
 * inputs would. The inputs are odometer updates, a chronometer tick, a packaged roadbook, a
 * loopback TCP box, a replayed GPS track and the logs database. Each test first registers undo
 * actions through Set, Output or direct adds to the restore list, then changes state and asserts
 * on what the services report. The constructor must run before any test so the services, databases
 * and the race in use exist and can be restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Rabbit2.Services;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Rabbit2.Services.Odometers;
using Xamarin.Forms;
using Xunit;
using static Rabbit2.Services.AppSettings;
using static Rabbit2.Services.Models.SubStageType;

namespace Rabbit2.Tests
{
    /// <summary>
    /// Uses the shared services, creating each only when it is not there yet. Each test navigates a
    /// race of its own; Dispose puts back the race in use and every setting the test changed.
    /// </summary>
    public class NavigationTests : IDisposable
    {
        /// <summary>
        /// Undo actions gathered during the test; Dispose runs them last-added first.
        /// </summary>
        readonly List<Action> restore = new List<Action>();

        static StageNavigationService Nav => StageNavigationService.Instance;
        static Rabbit2.Services.OdoTrips.OdoTrip Trip => Nav.OdoTrip;

        /// <summary>
        /// Runs before every test. It starts the shared services and creates the GPS auto-adjust
        /// service only if no instance exists yet, then records the current race for restoring.
        /// </summary>
        public NavigationTests()
        {
            TestHost.StartServices();
            if (AutoAdjustByGpsService.Instance == null) new AutoAdjustByGpsService();
            MainService.InitDbs(TestHost.Home);
            var race = Nav.StageNavigator.Race;
            // Reloading the selected stage after putting the race back makes the navigator match
            // it again.
            restore.Add(() => { Nav.StageNavigator.Race = race; Nav.LoadSelectedStage(); });
        }

        public void Dispose()
        {
            // Reversing makes undo run in the opposite order to registration. A setting changed
            // twice (ReversedKm goes false, true, false in the trip test) is first set back to the
            // intermediate values and ends at the value it had before the test.
            restore.Reverse();
            restore.ForEach(a => a());
        }

        // Standard output, where sounds and speech go, until Dispose.
        StringWriter Output()
        {
            var stdout = Console.Out;
            var output = new StringWriter();
            // Writes go through a synchronized wrapper, so calls from several threads are
            // serialised while the test reads the captured text.
            Console.SetOut(TextWriter.Synchronized(output));
            restore.Add(() => Console.SetOut(stdout));
            return output;
        }

        // Sets the setting when a value is given; Dispose puts the old value back either way.
        void Set(string setting, object value = null)
        {
            // The setting is read and written by reflection as a static property. Passing no value
            // only snapshots it, which suits settings that the code under test itself changes.
            var property = typeof(AppSettings).GetProperty(setting);
            var old = property.GetValue(null);
            restore.Add(() => property.SetValue(null, old));
            if (value != null)
                property.SetValue(null, value);
        }

        /// <summary>
        /// Moves go through Move, which raises the odometer's data-updated event with the delta.
        /// The trips must react to that event, not only to the odometer's Km.
        /// </summary>
        [Fact]
        public void TripsCountTheSelectedOdometerDownWhenReversedAndGoBackOnlyWhileCalibrating()
        {
            var odometers = OdometersService.Instance;
            var odo = odometers.SelectedOdometer;
            var t1 = OdoTripsServices.Instance.OdoTrip1;
            var t2 = OdoTripsServices.Instance.OdoTrip2;
            decimal km1 = t1.Km, km2 = t2.Km;
            Set(nameof(ReversedKm), false);

            Move(odo, 0.25m);
            Assert.Equal(km1 + 0.25m, t1.Km);
            // With ReversedKm off, a backward move of 0.1 leaves the trip at +0.25.
            Move(odo, -0.1m);
            Assert.Equal(km1 + 0.25m, t1.Km);
            // With ReversedKm on, a forward move of 0.05 counts down: 0.25 - 0.05 = 0.2.
            Set(nameof(ReversedKm), true);
            Move(odo, 0.05m);
            Assert.Equal(km1 + 0.2m, t1.Km);

            // Calibrated to 0.2 km after counting 0.3: the trips take the 0.1 back.
            Set(nameof(ReversedKm), false);
            odometers.CalibartionStart();
            Move(odo, 0.3m);
            odometers.CalibartionEnd(0.2m);
            // The trip stood at +0.2 and counted the 0.3 to +0.5; the 0.1 taken back leaves +0.4.
            // Trip 2 gets the same +0.4 over its own start.
            Assert.Equal(km1 + 0.4m, t1.Km);
            Assert.Equal(km2 + 0.4m, t2.Km);
        }

        /// <summary>
        /// Regularity uses the stage's sub-stage table, the trip's km and the wall clock through
        /// UpdateChronometer. Sound and speech are checked as text on the captured standard output.
        /// </summary>
        [Fact]
        public void RegularityFollowsTheStageClockAndTheTrip()
        {
            Set(nameof(IdealOdometer), false);
            Set(nameof(Units), "Km/h");
            Set(nameof(ShowCentsOfSecondsInIdealTime), false);
            Set(nameof(SilenceMode), false);
            // 0-5 km at 60 (0:00-5:00), 5-10 at 30 (5:00-15:00), then a link at 40; started 10 min ago.
            var stage = NewStage("REG", DateTimeService.Now.AddMinutes(-10), (Speed, 0, 5, 60), (Speed, 5, 10, 30), (Link, 10, 12, 40));
            // References at 6.5 and 7.6 km. At 7 km only the second lies ahead.
            stage.References.Add(new Reference { Number = 1, Km = 6.5m });
            stage.References.Add(new Reference { Number = 2, Km = 7.6m });
            Navigate(stage);
            var reg = Nav.RegularityData;
            Trip.Speed = 0;
            // Output is captured before the trip moves so the sub-stage chime is caught.
            var output = Output();

            // At 7 km the ideal time is 5:00 + 2 km at 30 km/h = 9:00, so a minute late.
            Trip.SetKm(7m);
            Nav.UpdateChronometer();
            Assert.InRange(reg.Chronometer, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10.02));
            Assert.Equal("10:00", reg.ChronometerShortText);
            // The ideal km after 10:00 is 5 km by 5:00, plus 5 minutes at 30 km/h (2.5 km), giving
            // 7.5.
            Assert.InRange(Nav.StageNavigator.KmIdeal, 7.5m, 7.51m);
            // The text shows the current sub-stage (Speed, 30) then the next one (Link, 40).
            Assert.Equal("V30>D40", reg.SubStageText);
            Assert.InRange(reg.TimeToIdeal, 60m, 61m);
            Assert.StartsWith("+60.", reg.TimeToIdealText);
            // Entering sub-stage 2 chimes; the next reference is 0.6 km on.
            Assert.Contains("[sound] play BeepChangeSubStage", output.ToString());
            Assert.Equal(0.6m, reg.KmRegressiveReference);

            // At 8 km the ideal time is 11:00, so a minute early, and no reference is left.
            Trip.SetKm(8m);
            Nav.UpdateChronometer();
            Assert.InRange(reg.TimeToIdeal, -60m, -59m);
            Assert.Equal(0m, reg.KmRegressiveReference);
            // While early, the tick sounds the go-slower alert once its interval has passed.
            Set(nameof(SoundDelayedOrAdvanced), true);
            // The setting is turned on only after the early state is reached, and the loop keeps
            // ticking until the sound appears or 5 s pass.
            Assert.True(WaitFor(() => { Nav.UpdateChronometer(); return output.ToString().Contains("[sound] play GoSlow"); }));

            // A countdown 1.5 s ahead speaks its last second and ends once its time is reached.
            restore.Add(() => TimeCountdown = null);
            // The countdown is a time of day in seconds, and the tick sets it back to null when
            // that time is reached.
            TimeCountdown = DateTimeService.Now.TimeOfDay.TotalSeconds + 1.5;
            Assert.True(WaitFor(() => { Nav.UpdateChronometer(); return TimeCountdown == null; }));
            Assert.Contains("Speak: 1" + Environment.NewLine, output.ToString());

            // Moving the start 5 minutes ahead makes the chronometer negative and the ideal km 0,
            // even with the trip at 8 km.
            stage.StartTime = DateTimeService.Now.AddMinutes(5);
            Nav.UpdateChronometer();
            Assert.True(reg.Chronometer < TimeSpan.Zero);
            Assert.StartsWith("-0", reg.ChronometerShortText);
            Assert.Equal(0m, Nav.StageNavigator.KmIdeal);
        }

        [Fact]
        public void RoadbookPackageGivesOneStageAndItsLockAndABadOneLeavesNoLock()
        {
            // Open changes these settings, so they are only snapshotted here.
            foreach (var setting in new[] { nameof(RoadBookLockDateIni), nameof(RoadBookLockDateFin), nameof(RoadBookPassword), nameof(ShowRoadbookForRaid), nameof(ShowCompassInsteadOfSubStage), nameof(ShowCronoInsteadOfTimeToIdeal) })
                Set(setting);
            // Open replaces the stages of the race in use, so it gets one of this test's own.
            Navigate(NewStage("OLD", DateTime.Today));
            var xml = "<Etapa><DateIni>2030-05-01T08:00:00</DateIni><DateFin>2030-05-02T20:30:00</DateFin><Senha>pw</Senha><Trechos>"
                + "<Trecho><Tipo>V</Tipo><KmInicial>0</KmInicial><KmFinal>7.5</KmFinal><Velocidade>60</Velocidade></Trecho>"
                + "<Trecho><Tipo>D</Tipo><KmInicial>7.5</KmInicial><KmFinal>10.5</KmFinal><Duracao>00:06:00</Duracao></Trecho>"
                + "</Trechos><Referencias><Referencia><NumeroTrecho>1</NumeroTrecho><Km>1.25</Km><Radio>30</Radio></Referencia>"
                + "<Referencia><NumeroTrecho>2</NumeroTrecho><Km>8.1</Km><CasasDecimais>2</CasasDecimais></Referencia></Referencias></Etapa>";
            // The bytes are written into the package as is and compared after extraction, so any
            // content works.
            byte[] image = { 137, 80, 78, 71, 1, 2, 3 };

            // Package encrypts each file, zips them and encrypts the zip, which is the form Open
            // reads.
            RoadBook.Open("test.rbk", Package(("roadbook.xml", Encoding.UTF8.GetBytes(xml)), ("tulip1.png", image)));

            var race = Nav.StageNavigator.Race;
            var stage = Assert.Single(race.Stages);
            Assert.Same(stage, Nav.StageNavigator.Stage);
            Assert.Equal(new[] { Speed, Link }, stage.SubStages.Select(s => s.Type));
            // A Speed sub-stage of 7.5 km at 60 km/h lasts 7.5 minutes. The Link one covers 3 km
            // in 6 minutes, so its speed is 30 km/h and it ends at 7.5 + 6 = 13.5 minutes.
            Assert.Equal(TimeSpan.FromMinutes(7.5), stage.SubStages[0].Duration);
            Assert.Equal(30m, stage.SubStages[1].Speed);
            Assert.Equal(TimeSpan.FromMinutes(13.5), stage.SubStages[1].TimeFin);
            Assert.Equal(new[] { 1.25m, 8.1m }, stage.References.Select(r => r.Km));
            // The first reference has no decimals element and gets 3. The second gives 2. A
            // reference without a radius element takes AutoAdjustByGpsRatio.
            Assert.Equal(new[] { 3, 2 }, stage.References.Select(r => r.Decimals));
            Assert.Equal(new[] { true, false }, stage.References.Select(r => r.Exac));
            Assert.Equal(new[] { 30, AutoAdjustByGpsRatio }, stage.References.Select(r => r.Radio));
            // Lock formats the lock start, lock end and password; the dates are read from the
            // package's XML.
            Assert.Equal("2030-05-01 08:00|2030-05-02 20:30|pw", Lock());
            var rbk = CrossSystemIO.Instance.PathCombineWithRootDir("rbk");
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(rbk, "tulip1.png")));
            // The images are extracted into the rbk folder but the roadbook XML is not left there.
            Assert.False(File.Exists(Path.Combine(rbk, "roadbook.xml")));

            // A package that is not encrypted and zipped makes Open throw. It clears the lock,
            // giving empty dates and password, and leaves the loaded stage in place.
            Assert.ThrowsAny<Exception>(() => RoadBook.Open("bad.rbk", Encoding.ASCII.GetBytes("not a package")));
            Assert.Equal("||", Lock());
            Assert.Same(stage, Assert.Single(race.Stages));
        }

        [Fact]
        public void BoxUp10MessageMovesTheTripByBtn10UpValueMetres()
        {
            Set(nameof(Work10m), false);
            // With Work10m off, the up-10 message moves the trip by Btn10UpValue metres: 25 m
            // gives 0.025 km.
            Set(nameof(Btn10UpValue), 25);
            BoxButtonsService.Instance.SetOnUpDown(null);
            var box = OdometersService.Instance.RabbitTestOdometer;
            var listener = new TcpListener(IPAddress.Loopback, RabbitBoxOdometer.RabbitBoxTcpPort);
            // The port may still be closing from an earlier link.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Start is retried until the port can be bound or 5 s pass.
            Assert.True(WaitFor(() => { try { listener.Start(); return true; } catch (SocketException) { return false; } }));
            Socket client = null;
            // Undo runs even if a later step fails. client is null-checked because the accept may
            // not have happened.
            restore.Add(() => { box.Disconnect(); client?.Dispose(); listener.Stop(); });
            box.ConnectBoxTcp("127.0.0.1", 2);
            client = listener.AcceptSocket();
            decimal km = Trip.Km;
            // The message is sent on the accepted socket, so it reaches the app as if from the
            // box.
            client.Send(Encoding.ASCII.GetBytes("11|"));
            Assert.True(WaitFor(() => Trip.Km != km));
            Assert.Equal(km + 0.025m, Trip.Km);
        }

        [Fact]
        public void GpsFixInsideAReferenceRadiusCorrectsTheTripOutsideDoesNothing()
        {
            Set(nameof(AutoAdjustByGpsPosition), true);
            var stage = NewStage("GPS", DateTimeService.Now.AddMinutes(-1), (Speed, 0, 5, 60));
            // The reference at 2 km has a 20 m radius and allows GPS adjustment.
            stage.References.Add(new Reference { Number = 1, Km = 2m, Latitude = 40, Longitude = -3, Radio = 20, AutoAdjustByGpsPosition = true });
            Navigate(stage);
            // The trip is 0.02 km short of the reference, which is the correction expected.
            Trip.SetKm(1.98m);
            // The receiver replays one line a second: 111 m from the reference, then 4 m.
            var track = Path.Combine(TestHost.Home, "track.csv");
            File.WriteAllLines(track, new[] { "40.001,-3,0,0", "40.00004,-3,0,0" });
            var corrections = new List<decimal>();
            EventHandler<decimal> onCorrection = (s, d) => corrections.Add(d);
            var gps = GpsService.Instance;
            var oldTrack = Environment.GetEnvironmentVariable("RABBIT2_GPS_TRACK");
            AutoAdjustByGpsService.Instance.OdometerCorrectionHappened += onCorrection;
            // Stopping the GPS on the main thread and unhooking the handler come before the track
            // variable is reset.
            restore.Add(() =>
            {
                Device.InvokeOnMainThreadAsync(() => gps.Stop()).Wait();
                AutoAdjustByGpsService.Instance.OdometerCorrectionHappened -= onCorrection;
                Environment.SetEnvironmentVariable("RABBIT2_GPS_TRACK", oldTrack);
            });
            // The variable points the GPS service at the replay file. It is set before
            // StartLocationUpdates reads it.
            Environment.SetEnvironmentVariable("RABBIT2_GPS_TRACK", track);
            Device.InvokeOnMainThreadAsync(() => { gps.Stop(); gps.StartLocationUpdates(); }).Wait();
            // lastPosition is kept once the handlers have had the fix.
            Assert.True(WaitFor(() => gps.lastPosition?.Latitude == 40.00004));
            // The first fix, 111 m away, is outside the 20 m radius and corrects nothing. The
            // second, at 4 m, sets the trip to 2 km, a correction of 2 - 1.98 = 0.02.
            Assert.Equal(new[] { 0.02m }, corrections);
            Assert.Equal(2m, Trip.Km);
        }

        [Fact]
        public void LogIsWrittenWhileATimedSubStageRunsAndClearedBeforeTheStart()
        {
            Set(nameof(SaveLogs), true);
            var stage = NewStage("LOGS", DateTimeService.Now.AddMinutes(-1), (Speed, 0, 5, 60));
            Navigate(stage);
            // At 0.5 km, one minute into a 60 km/h sub-stage, the stage is inside sub-stage 1, so
            // the log records S1.
            Trip.SetKm(0.5m);
            Nav.UpdateChronometer();
            MainService.AddNewLog(false, null, 0);
            Assert.True(WaitFor(() => MainService.LogsDb.GetLogs("LOGS").Result.Count == 1));
            var log = MainService.LogsDb.GetLogs("LOGS").Result[0];
            Assert.Equal("S1", log.SubStage);
            Assert.Equal(0.5f, log.Km);
            Assert.False(log.IsAdjust);

            // With the start a minute ahead, the next log call clears the stage's logs rather than
            // adding one. The count falls to 0.
            stage.StartTime = DateTimeService.Now.AddMinutes(1);
            Nav.UpdateChronometer();
            MainService.AddNewLog(false, null, 0);
            Assert.True(WaitFor(() => MainService.LogsDb.GetLogs("LOGS").Result.Count == 0));
        }

        static string Lock() => $"{RoadBookLockDateIni:yyyy-MM-dd HH:mm}|{RoadBookLockDateFin:yyyy-MM-dd HH:mm}|{RoadBookPassword}";

        /// <summary>
        /// Km is raised first and the event gets the new total and the delta. The delta is what the
        /// trips count.
        /// </summary>
        static void Move(Odometer odo, decimal km)
        {
            odo.Km += km;
            odo.TriggerDataUpdated(odo.Km, km);
        }

        /// <summary>
        /// Each sub-stage gets its duration from its km range and speed. CalculateExtendedData then
        /// fills the values that depend on the sub-stages before it, such as the end times.
        /// </summary>
        static Stage<SubStageEditorModel> NewStage(string name, DateTime start, params (SubStageType type, decimal ini, decimal fin, decimal speed)[] subStages)
        {
            var stage = new Stage<SubStageEditorModel> { Name = name, StartTime = start };
            foreach (var s in subStages)
            {
                var subStage = new SubStageEditorModel { Type = s.type, KmIni = s.ini, KmFin = s.fin, Speed = s.speed };
                subStage.CalcDuration();
                stage.SubStages.Add(subStage);
            }
            stage.SubStages.CalculateExtendedData();
            return stage;
        }

        /// <summary>
        /// The stage becomes the only stage of a new race, and LoadSelectedStage makes it the one
        /// navigated.
        /// </summary>
        static void Navigate(Stage<SubStageEditorModel> stage)
        {
            var race = new Race<SubStageEditorModel>();
            race.Stages.Add(stage);
            Nav.StageNavigator.Race = race;
            Nav.LoadSelectedStage();
        }

        // An .rbk package: a zip of the files, each encrypted, encrypted as a whole.
        static byte[] Package(params (string name, byte[] data)[] files)
        {
            using (var zip = new MemoryStream())
            {
                // The archive is disposed before ToArray so the zip is complete. Leaving the
                // stream open keeps it readable afterwards.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    foreach (var file in files)
                        using (var entry = archive.CreateEntry(file.name).Open())
                            entry.Write(Encrypt(file.data));
                return Encrypt(zip.ToArray());
            }
        }

        /// <summary>
        /// Encryption goes through files because the platform service works on paths. The same temp
        /// file is overwritten on each call.
        /// </summary>
        static byte[] Encrypt(byte[] data)
        {
            var plain = Path.Combine(TestHost.Home, "plain.bin");
            File.WriteAllBytes(plain, data);
            DependencyService.Get<ICrossEncDec>().EncryptFile(plain, plain + ".enc");
            return File.ReadAllBytes(plain + ".enc");
        }

        /// <summary>
        /// Polls until the condition holds, giving false after 5 s instead of failing.
        /// </summary>
        static bool WaitFor(Func<bool> done) => SpinWait.SpinUntil(done, 5000);
    }
}
