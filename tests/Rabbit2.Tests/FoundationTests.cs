/*
 * Checks the race file, stage and sub-stage editing in StagesGridViewModel, the editor row's time
 * parsing, the calibration history, the logs and checkpoint databases, and the speech service. A
 * race is saved encrypted through EncDecService to default.txt under TestHost.Home and loaded
 * back, and most tests delete or rewrite that file first. Work the app does on the main thread
 * runs through Ui, which waits for the action and then for anything it queued there, and rethrows
 * the action's exception on the test thread. Two display settings that loading a race changes are
 * saved when the class is built and restored in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Crono.Db;
using Rabbit2.Services;
using Rabbit2.Services.Db;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using TalvaLio.Common.Models;
using Xamarin.Forms;
using Xunit;

namespace Rabbit2.Tests
{
    public class FoundationTests : IDisposable
    {
        /// <summary>
        /// Tests delete or overwrite this file, the one SaveRace writes and LoadRace reads.
        /// </summary>
        static readonly string RaceFile = Path.Combine(TestHost.Home, "default.txt");
        // Loading a race changes two display settings; they are put back after each test.
        readonly bool compass = AppSettings.ShowCompassInsteadOfSubStage, crono = AppSettings.ShowCronoInsteadOfTimeToIdeal;

        public FoundationTests()
        {
            TestHost.Init();
            // Created once if missing; it encrypts the race file on save and decrypts it on load.
            if (EncDecService.Instance == null)
                new EncDecService();
        }

        public void Dispose()
        {
            AppSettings.ShowCompassInsteadOfSubStage = compass;
            AppSettings.ShowCronoInsteadOfTimeToIdeal = crono;
        }

        // Runs the action on the main thread, as the app's pages do, then what it queued there.
        static void Ui(Action action)
        {
            var done = new ManualResetEventSlim();
            Exception error = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                try { action(); } catch (Exception ex) { error = ex; }
                Device.BeginInvokeOnMainThread(done.Set);
            });
            // Fails after five seconds, and an exception from the action is thrown here, on the
            // test thread.
            Assert.True(done.Wait(5000));
            if (error != null)
                throw error;
        }

        [Fact]
        public void RaceIsSavedEncryptedAndLoadedBackWithStagesSubStagesAndReferences()
        {
            // NotRegularity is saved with the race, and loading it turns on the compass display
            // setting checked at the end.
            var race = new Race<SubStageEditorModel> { NotRegularity = true };
            race.AddNewStage();
            race.Stages[0].Name = "Montes";
            race.Stages[0].SubStages.Add(new SubStageEditorModel { KmIni = 0, KmFin = 10, Speed = 40, Duration = TimeSpan.FromMinutes(15) });
            race.Stages[0].SubStages.Add(new SubStageEditorModel { KmIni = 10, KmFin = 16, Speed = 36, Duration = TimeSpan.FromMinutes(10) });
            // A Radio of 0 is replaced on load by AppSettings.AutoAdjustByGpsRatio, while 50 is
            // kept.
            race.Stages[0].References.Add(new Reference { Km = 2.5m, Radio = 0 });
            race.Stages[0].References.Add(new Reference { Km = 7m, Radio = 50 });
            // A stage added without a name gets "02", its place in the race.
            race.AddNewStage();
            race.SaveRace();

            // The stage name does not appear in the file, so its text is not plain.
            Assert.DoesNotContain("Montes", File.ReadAllText(RaceFile));

            var loaded = Race<SubStageEditorModel>.LoadRace();
            Assert.Equal(new[] { "Montes", "02" }, loaded.Stages.Select(s => s.Name));
            var subs = loaded.Stages[0].SubStages;
            Assert.Equal(16m, subs[1].KmFin);
            // Numbers and times are not saved; they are rebuilt on load.
            Assert.Equal(2, subs[1].Number);
            // TimeFin of the second row is the two durations added: 15 + 10 = 25 minutes.
            Assert.Equal(TimeSpan.FromMinutes(25), subs[1].TimeFin);
            Assert.Equal(new[] { 2.5m, 7m }, loaded.Stages[0].References.Select(r => r.Km));
            Assert.Equal(new[] { AppSettings.AutoAdjustByGpsRatio, 50 }, loaded.Stages[0].References.Select(r => r.Radio));
            Assert.True(AppSettings.ShowCompassInsteadOfSubStage);
        }

        [Fact]
        public void MissingOrCorruptRaceFileGivesOneEmptyStage01()
        {
            // No file, text that is not encrypted, and encrypted text that is not JSON all load as
            // one stage 01 with no rows.
            foreach (var content in new[] { null, "not a race file", EncDecService.Instance.Encrypt("{ not json") })
            {
                File.Delete(RaceFile);
                if (content != null)
                    File.WriteAllText(RaceFile, content);

                var race = Race<SubStageEditorModel>.LoadRace();
                var stage = Assert.Single(race.Stages);
                Assert.Equal("01", stage.Name);
                Assert.Empty(stage.SubStages);
            }
        }

        [Fact]
        public void StagesAreAddedDuplicatedAndDeletedWithNamesThatSkipTakenOnes()
        {
            File.Delete(RaceFile);
            StagesGridViewModel vm = null;
            Ui(() => vm = new StagesGridViewModel());
            // The first stage's only row gets KmFin 12, so the copies can be checked for it.
            vm.SubStages[0].KmFin = 12;

            Ui(() =>
            {
                // Duplicating 01 gives 01-1; with 01 selected again, the next copy skips the taken
                // name and becomes 01-2.
                vm.DuplicateStage();
                vm.SelectStage(0);
                vm.DuplicateStage();
            });
            Assert.Equal(new[] { "01", "01-1", "01-2" }, vm.Race.Stages.Select(s => s.Name));
            Assert.Equal(12m, vm.SubStages.Single().KmFin);
            // The grid's row holds KmFin 12 but is not the object in stage 01, so the copy has
            // rows of its own.
            Assert.NotSame(vm.Race.Stages[0].SubStages[0], vm.SubStages[0]);

            Ui(() =>
            {
                vm.SelectStage(1);
                // Deletes 01-1, then adds a stage.
                vm.DeleteStage();
                vm.AddNewStage();
            });
            // Three stages give "03", which is free; "01-2" stays.
            Assert.Equal(new[] { "01", "01-2", "03" }, vm.Race.Stages.Select(s => s.Name));
            Ui(() =>
            {
                vm.AddNewStage();
                vm.SelectStage(2);
                vm.DeleteStage();
                vm.AddNewStage();
            });
            // "04" is taken by then, so the next free number is used.
            Assert.Equal(new[] { "01", "01-2", "04", "05" }, vm.Race.Stages.Select(s => s.Name));
            // Each change is saved at once, so the file loaded back has the same names.
            Assert.Equal(vm.Race.Stages.Select(s => s.Name), Race<SubStageEditorModel>.LoadRace().Stages.Select(s => s.Name));

            Ui(() =>
            {
                while (vm.Race.Stages.Count > 1)
                    vm.DeleteStage();
                // Deleting the last stage leaves a new empty 01 rather than no stage.
                vm.DeleteStage();
            });
            Assert.Equal("01", Assert.Single(vm.Race.Stages).Name);
        }

        [Fact]
        public void SubStagesAreInsertedChainedAndRemovedInTheGrid()
        {
            File.Delete(RaceFile);
            StagesGridViewModel vm = null;
            Ui(() => vm = new StagesGridViewModel());
            var first = Assert.Single(vm.SubStages);
            first.KmFin = 10;

            SubStageEditorModel last = null, middle = null;
            // A row added at the end starts where the previous row ends and gets the focus on
            // KmFin.
            Ui(() => last = vm.AddNewSubStage());
            Assert.True(last.TxtKmFinFocus);
            Assert.Equal(10m, last.KmIni);

            // A row inserted in the middle also starts at 10 but takes no focus.
            Ui(() => middle = vm.InsertSubStageAt(1));
            Assert.False(middle.TxtKmFinFocus);
            Assert.Equal(10m, middle.KmIni);
            Assert.Equal(new[] { first, middle, last }, vm.SubStages);

            middle.KmFin = 18;
            // Removing the middle row, which ended at 18, leaves the next row starting at the
            // first row's 10 and renumbers it 2.
            vm.RemoveSubStageAt(1);
            Assert.Equal(10m, last.KmIni);
            Assert.Equal(2, last.Number);
            // Removing the first row moves the remaining one to start at 0 as number 1.
            vm.RemoveSubStageAt(0);
            Assert.Equal(0m, last.KmIni);
            Assert.Equal(1, last.Number);
            // An index past the end removes nothing.
            vm.RemoveSubStageAt(5);
            Assert.Single(vm.SubStages);

            // Rows added one after the other take the next places, and a new stage is saved with its row.
            SubStageEditorModel second = null, third = null;
            // Both new rows go to the end, in order, numbered 2 and 3.
            Ui(() => { second = vm.AddNewSubStage(); third = vm.AddNewSubStage(); });
            Assert.Equal(new[] { last, second, third }, vm.SubStages);
            Assert.Equal(3, third.Number);
            Ui(() => vm.AddNewStage());
            // The new stage is saved with one row of its own.
            Assert.Single(Race<SubStageEditorModel>.LoadRace().Stages.Last().SubStages);
        }

        [Fact]
        public void EditorRowParsesDurationAndFinishTimeAndRejectsMalformedOnes()
        {
            // 05:30 is read as minutes and seconds, 330 seconds, and the string is rewritten as
            // 00:05:30.0.
            var row = new SubStageEditorModel { DurationString = "05:30" };
            Assert.True(row.TryParseDuration());
            Assert.Equal(TimeSpan.FromSeconds(330), row.Duration);
            Assert.Equal("00:05:30.0", row.DurationString);

            row.TimeFinString = "01:30";
            // Unlike the duration, 01:30 here is hours and minutes: 90 minutes.
            Assert.True(row.TryParseTimeFin());
            Assert.Equal(TimeSpan.FromMinutes(90), row.TimeFin);

            row.DurationString = "5x:30";
            // Malformed text returns false and keeps the last good value, as checked below.
            Assert.False(row.TryParseDuration());
            row.TimeFinString = "1:3o";
            Assert.False(row.TryParseTimeFin());
            Assert.Equal(TimeSpan.FromSeconds(330), row.Duration);
            Assert.Equal(TimeSpan.FromMinutes(90), row.TimeFin);

            row.DurationString = "";
            // Empty text counts as success but also leaves the duration as it was.
            Assert.True(row.TryParseDuration());
            Assert.Equal(TimeSpan.FromSeconds(330), row.Duration);
        }

        [Fact]
        public void CalibrationHistoryKeepsTwentyNewestNonFavouritesAndEveryFavourite()
        {
            var history = new CalibrationHistory();
            // fav-a goes in before any call to AddActualRs, fav-b after the first.
            history.logs.Add(new CalibrationLog { Name = "fav-a", IsFavorite = true });
            for (int i = 0; i < 23; i++)
            {
                // Each call adds a non-favourite whose name starts with the given text; the name
                // may go on after a space, hence the Split below.
                history.AddActualRs("C" + i);
                if (i == 0)
                    history.logs.Add(new CalibrationLog { Name = "fav-b", IsFavorite = true });
            }

            Assert.Equal(new[] { "fav-a", "fav-b" }, history.logs.Where(l => l.IsFavorite).Select(l => l.Name));
            var kept = history.logs.Where(l => !l.IsFavorite).Select(l => l.Name.Split(' ')[0]).ToList();
            // 23 were added and the newest 20 kept, so C0 to C2 are dropped, while the favourites
            // stay in their order whatever their age.
            Assert.Equal(Enumerable.Range(3, 20).Select(i => "C" + i), kept);
        }

        [Fact]
        public void LogsOfAStageAreSavedReadAndDeleted()
        {
            MainService.InitDbs(TestHost.Home);
            var db = MainService.LogsDb;
            // A new stage name for each run, plus a second one to show that deleting one stage
            // leaves the other.
            string stage = "S-" + Guid.NewGuid().ToString("N"), other = stage + "-b";
            var now = DateTime.Now;
            // Created one second before the stage's other row, so it comes first in GetLogs.
            var adjust = new LogTime { Stage = stage, CreatedAt = now.AddSeconds(-1), IsAdjust = true, AdjustValue = -10, TimeToIdeal = "-1.0" };
            db.SaveLogTimeAsync(new LogTime { Stage = stage, CreatedAt = now, Km = 1.5f }).Wait();
            db.SaveLogTimeAsync(adjust).Wait();
            db.SaveLogTimeAsync(new LogTime { Stage = other, CreatedAt = now }).Wait();
            // Runs what the saves queued on the main thread, so TimesAdjustsAlert holds the
            // adjust.
            Ui(() => { });
            Assert.Contains(adjust, db.TimesAdjustsAlert);

            // Oldest first: the adjust with Km 0, then 1.5.
            Assert.Equal(new[] { 0f, 1.5f }, db.GetLogs(stage).Result.Select(l => l.Km));
            Assert.Equal(-10, db.GetLogsOnlyAdjusts(stage).Result.Single().AdjustValue);
            Assert.Equal("-1.0", db.GetLogAdjust(adjust.Id.Value).TimeToIdeal);

            // DeleteLogs removes only this stage's rows, along with its adjusts in
            // TimesAdjustsAlert.
            db.DeleteLogs(stage).Wait();
            Assert.Empty(db.GetLogs(stage).Result);
            Assert.Empty(db.TimesAdjustsAlert);
            Assert.Single(db.GetLogs(other).Result);
        }

        [Fact]
        public void NearestCheckpointsComeFirst()
        {
            // A new folder, so the database starts empty.
            var folder = Path.Combine(TestHost.Home, "crono-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var db = new CronoDb(folder);
            // At the equator 0.01 degrees of longitude is about 1112 m.
            db.AddPcsAsync(new List<Pc>
            {
                new Pc { Id = 1, Name = "far", Longitude = 0.05, RadioTolerance = 1 },
                new Pc { Id = 2, Name = "near", Longitude = 0.01, RadioTolerance = 1.2 },
                new Pc { Id = 3, Name = "mid", Longitude = -0.02, RadioTolerance = 1 },
            }).Wait();

            // With 2, the result holds the two nearest checkpoints, nearest first.
            var near = db.GetNearPcs(new GpsPositon { Latitude = 0, Longitude = 0 }, 2);
            Assert.Equal(new[] { "near", "mid" }, near.Select(p => p.Name));
            Assert.InRange(near[0].Distance, 1100, 1125);
            // near, about 1112 m away with tolerance 1.2, is inside; mid, about 2224 m away with
            // tolerance 1, is not.
            Assert.True(near[0].IsInside);
            Assert.False(near[1].IsInside);
        }

        [Fact]
        public void SpeechIsSpokenUnlessInSilenceMode()
        {
            var sound = SoundService.Instance ?? new SoundService();
            bool silence = AppSettings.SilenceMode;
            var console = Console.Out;
            var output = new StringWriter();
            // TextToSpeech here writes "Speak: " lines to standard output, which is captured; the
            // synchronized writer lets another thread write while the test reads.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                // In silence mode neither the speech nor the beep should reach the output.
                AppSettings.SilenceMode = true;
                sound.Speak("quiet please");
                sound.Beep();
                AppSettings.SilenceMode = false;
                sound.Speak("go ahead");

                // Speech may arrive later from another thread, so the output is polled for up to
                // five seconds.
                var deadline = DateTime.Now.AddSeconds(5);
                while (!output.ToString().Contains("Speak: go ahead") && DateTime.Now < deadline)
                    Thread.Sleep(10);
            }
            finally
            {
                Console.SetOut(console);
                AppSettings.SilenceMode = silence;
            }
            Assert.Contains("Speak: go ahead", output.ToString());
            Assert.DoesNotContain("quiet please", output.ToString());
            Assert.DoesNotContain("play Beep", output.ToString());
        }
    }
}
