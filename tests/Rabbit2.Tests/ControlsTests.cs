/*
 * Builds the app's Xamarin.Forms controls and popups, drives them as a user would (clicking
 * buttons, firing touch and tap gestures, typing into entries) and checks the labels, visibility
 * and values that result. The controls read and change shared singletons such as
 * StageNavigationService, OdometersService, AppSettings and the logs database, so each test saves
 * what it changes and puts it back, either in a finally block or through With. Controls are built
 * and updated on the main thread through OnMain, and Settle lets the work they post there finish
 * before anything is asserted. All walks the logical tree, so buttons and entries inside popup
 * views can be found by text or type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rabbit2.Controls;
using Rabbit2.Controls.Helpers;
using Rabbit2.Controls.Popups;
using Rabbit2.Resources;
using Rabbit2.Services;
using Rabbit2.Services.Db;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Rabbit2.Services.OdoTrips;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.SfGauge.XForms;
using Syncfusion.XForms.PopupLayout;
using TouchTracking;
using Xamarin.Forms;
using Xunit;

namespace Rabbit2.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this starts the services and opens the
        /// databases under TestHost.Home before every test.
        /// </summary>
        public ControlsTests()
        {
            TestHost.StartServices();
            MainService.InitDbs(TestHost.Home);
        }

        /// <summary>
        /// There is one shared navigator, and the stage, trip and regularity data the tests change
        /// belong to it, which is why those changes are undone afterwards.
        /// </summary>
        static StageNavigationService Nav => StageNavigationService.Instance;

        /// <summary>
        /// Controls are created and updated inside this, and awaiting it waits until the action has
        /// run on the main thread.
        /// </summary>
        static Task OnMain(Action action) => Device.InvokeOnMainThreadAsync(action);

        // Lets what the controls post to the main thread run.
        static async Task Settle() { for (int i = 0; i < 5; i++) await OnMain(() => { }); }

        // Runs body with these AppSettings, then puts the earlier values back.
        static async Task With(object settings, Func<Task> body)
        {
            // Pairs each property of the anonymous settings object with the AppSettings static
            // property of the same name; a name AppSettings lacks gives null there, and the next
            // line then throws.
            var props = settings.GetType().GetProperties().Select(p => (p, s: typeof(AppSettings).GetProperty(p.Name))).ToList();
            // The current values are all read before any is set, so the finally block can restore
            // them in the same order even when the body fails.
            var saved = props.Select(x => x.s.GetValue(null)).ToList();
            props.ForEach(x => x.s.SetValue(null, x.p.GetValue(settings)));
            try { await body(); }
            finally { for (int i = 0; i < props.Count; i++) props[i].s.SetValue(null, saved[i]); }
        }

        // A plain application with the style the popups look up, and a page for alerts.
        static void AppResources()
        {
            // Reuses an existing application, and the checks only add what is missing, so calling
            // this from several tests keeps one page and one style.
            var app = Application.Current ?? new Application();
            if (app.MainPage == null) app.MainPage = new ContentPage();
            if (!app.Resources.ContainsKey("btnStyle")) app.Resources["btnStyle"] = new Style(typeof(Button));
        }

        /// <summary>
        /// Walks in pre-order: the element itself, then each logical child's subtree in turn, so
        /// the content of a popup view is reached through LogicalChildren.
        /// </summary>
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>
        /// First throws when no button has that text, and when several do it takes the one met
        /// first in the walk.
        /// </summary>
        static Button ButtonIn(Element root, string text) => All(root).OfType<Button>().First(b => b.Text == text);

        [Fact]
        public async Task TopBarShowsClockSignedChronometerAndLostOdometerAlert()
        {
            var stage = Nav.StageNavigator.Stage;
            var odo = OdometersService.Instance;
            // The three values changed below are saved here and restored in finally, since later
            // tests share them.
            var (start, connected, message) = (stage.StartTime, odo.IsConnected, odo.IsConnectedMessage);
            try
            {
                RabbitTopBar bar = null;
                await OnMain(() => bar = new RabbitTopBar());
                Label L(string name) => bar.FindByName<Label>(name);
                var alert = bar.FindByName<View>("layoutAlert");
                (stage.StartTime, odo.IsConnected, odo.IsConnectedMessage) = (DateTimeService.Now.AddMinutes(5), false, "RabbitBox: lost");
                // The clock label shows the time passed in, 09:08:07, not the current time.
                bar.TimeChangedEvent(null, new DateTime(2024, 5, 1, 9, 8, 7));
                await Settle();
                // Only the first 8 characters of the chronometer are compared: some milliseconds
                // pass after the start is set, so it reads -00:04:59 followed by varying digits.
                Assert.Equal(("09:08:07", "-00:04:5", true, "RabbitBox: lost"), (L("lblClock").Text, L("lblCrono").Text.Substring(0, 8), alert.IsVisible, L("lblAlert").Text));

                (stage.StartTime, odo.IsConnected) = (DateTimeService.Now.AddHours(-1), true);
                // With the start one hour back and the odometer connected again, the chronometer
                // counts up from 01:00:0 and the alert is hidden.
                bar.TimeChangedEvent(null, DateTime.Now);
                await Settle();
                Assert.Equal(("01:00:0", false), (L("lblCrono").Text.Substring(0, 7), alert.IsVisible));
            }
            finally { (stage.StartTime, odo.IsConnected, odo.IsConnectedMessage) = (start, connected, message); }
        }

        [Fact]
        public Task TripShowsKmAndSpeedAndResetsOnlyWhenConfirmed() => With(new { ConfirmOdoReset = true, Work10m = false, Units = "Km/h" }, async () =>
        {
            AppResources();
            // A fresh OdoTrip rather than the navigator's, so the resets below touch no shared
            // trip.
            var trip = new OdoTrip();
            RabbitTrip view = null;
            await OnMain(() => { view = new RabbitTrip(); view.SetOdoTrip(trip); });
            trip.AddKms(1.25m);
            trip.Speed = 48.5m;
            // Labels are checked only after an explicit UpdateUI following each change to the
            // trip.
            await OnMain(view.UpdateUI);
            var odometer = view.FindByName<Label>("lblOdometer");
            // The expected texts use the same format strings in the current culture, so the check
            // holds whatever the decimal separator: 1.25 shows with three decimals and 48.5 with
            // one.
            Assert.Equal((1.25m.ToString("f3"), 48.5m.ToString("f1")), (odometer.Text, view.FindByName<Label>("lblSpeed").Text));

            // The first answer, Cancel, must leave 1.25 km, which is checked at the top of the
            // second pass; the second answer, OK, resets the trip to 0.
            foreach (var answer in new[] { Texts.Cancel, "OK" })
            {
                Assert.Equal(1.25m, trip.Km);
                await OnMain(() => view.OnResetTapped(null, EventArgs.Empty));
                await Settle();
                // Last takes the most recently shown confirm, which is the one this tap opened.
                ButtonIn(SfPopupLayout.Shown.OfType<SfConfirm>().Last().PopupView, answer).SendClicked();
                await Settle();
            }
            Assert.Equal(0m, trip.Km);
            await OnMain(view.UpdateUI);
            Assert.Equal(0m.ToString("f3"), odometer.Text);
        });

        [Fact]
        public Task RegularityFollowsTheDataAndTheBarGrowsWithTimeToIdeal() => With(new { Work10m = false, TimeDelayedOrAdvancedLimit = 0.5m, ShowRegressiveReference = false, ShowCronoInsteadOfTimeToIdeal = false, ShowCompassInsteadOfSubStage = false }, async () =>
        {
            var reg = Nav.RegularityData;
            RabbitRegularity view = null;
            await OnMain(() => { view = new RabbitRegularity(); view.SetRegularityData(reg); });
            Label L(string name) => view.FindByName<Label>(name);
            try
            {
                reg.ActualReference = reg.NextReference = null;
                (reg.TimeToIdeal, reg.SubStageText, reg.KmRegressiveSubStage) = (1.5m, "03 > 5", 0.15m);
                // With TimeToIdeal 1.5 the label gets a plus sign and the go-fast hint shows, 0.15
                // km regressive is yellow, and "03 > 5" becomes two spans with an arrow in place
                // of the ">".
                await OnMain(view.UpdateUI);
                Assert.Equal(("+" + 1.5m.ToString("f1"), true), (L("lblTimeToIdeal").Text, L("lblGoFast").IsVisible));
                Assert.Equal((0.15m.ToString("f3"), Color.Yellow), (L("lblRegressive").Text, L("lblRegressive").TextColor));
                Assert.Equal(new[] { "03 ", " \u21d2 5" }, L("lblSubStage").FormattedText.Spans.Select(s => s.Text));

                (reg.TimeToIdeal, reg.SubStageText, reg.KmRegressiveSubStage) = (-3m, "04", 0.05m);
                // At -3 the label keeps the value, but the needle stops at -2.0 and the slow-down
                // hint shows; "04" has no ">" so it stays plain text, and 0.05 km is red.
                await OnMain(view.UpdateUI);
                Assert.Equal(((-3m).ToString("f1"), -2.0, true), (L("lblTimeToIdeal").Text, view.FindByName<NeedlePointer>("needleTimeToIdeal").Value, L("lblSlowDown").IsVisible));
                Assert.Equal(("04", Color.Red), (L("lblSubStage").Text, L("lblRegressive").TextColor));
            }
            finally { view.RemoveBindings(); }

            var bar = new RabbitRegBar();
            // The bar widths below are computed against this 400-wide layout.
            bar.FindByName<Grid>("layoutBars").Layout(new Rectangle(0, 0, 400, 40));
            var (red, green) = (bar.FindByName<BoxView>("barRed"), bar.FindByName<BoxView>("barGreen"));
            // Select is lazy, so each SetBarSize runs right before its widths are read while
            // Assert.Equal enumerates: -0.5 gives 50 red, 1 gives 100 green, and 5 stops at 200
            // green.
            var widths = new[] { -0.5m, 1m, 5m }.Select(t => { bar.SetBarSize(t); return (red.WidthRequest, green.WidthRequest); });
            Assert.Equal(new[] { (50.0, 0.0), (0.0, 100.0), (0.0, 200.0) }, widths);
        });

        [Fact]
        public Task LapKeypadGivesTheTypedKmAndAnEmptyEntryChangesNothing() => With(new { Work10m = false }, async () =>
        {
            AppResources();
            RabbitLap lap = null;
            await OnMain(() => lap = new RabbitLap());
            async Task Press(params string[] keys)
            {
                // Every key is clicked in order inside one main-thread call, and Settle then lets
                // what they post finish.
                await OnMain(() => { foreach (var k in keys) ButtonIn(lap, k).SendClicked(); });
                await Settle();
            }
            try
            {
                await OnMain(lap.OpenLapDialog);
                // The keys build 12.344; "<-" removes the last 4 to give 12.34, "5" makes 12.345,
                // and the final "." is ignored because the entry already has one.
                await Press("1", "2", ".", "3", "4", "4", "<-", "5", ".");
                Assert.Equal((true, "12.345"), (lap.IsVisible, lap.KmNew));
                // OK sets the shared trip to the typed km and closes the dialog.
                await Press("OK");
                Assert.Equal((12.345m, false), (Nav.OdoTrip.Km, lap.IsVisible));

                await OnMain(lap.OpenLapDialog);
                // Typing 7 and deleting it leaves an empty entry, so OK changes nothing and the
                // dialog stays open.
                await Press("7", "<-", "OK");
                Assert.Equal((12.345m, true), (Nav.OdoTrip.Km, lap.IsVisible));
                // The box's up button, handled through BoxButtonsService, leaves the entry empty.
                await OnMain(BoxButtonsService.Instance.ClickedOnUp);
                Assert.Equal("", lap.KmNew);
            }
            finally { await Press("Cancel"); lap.Dispose(); }
        });

        [Fact]
        public Task BottomButtonsMoveTheTripByTheConfiguredMetres() => With(new { Btn1UpValue = 3, Btn1DownValue = -2, Work10m = true }, async () =>
        {
            RabbitBottomButtons view = null;
            await OnMain(() => view = new RabbitBottomButtons());
            var (plus, minus) = (view.FindByName<Button>("btnPlus"), view.FindByName<Button>("btnMinus"));
            // While Work10m is on, the labels show the configured values multiplied by ten: 3
            // becomes +30 and -2 becomes -20.
            Assert.Equal(("+30", "-20"), (plus.Text, minus.Text));
            decimal km = Nav.OdoTrip.Km;
            await OnMain(plus.SendClicked);
            // +30 m is 0.030 km.
            Assert.Equal(km + 0.030m, Nav.OdoTrip.Km);
            // With Work10m off, the minus button moves by its raw -2 m: 0.030 - 0.002 = 0.028 km
            // from the start.
            AppSettings.Work10m = false;
            await OnMain(minus.SendClicked);
            Assert.Equal(km + 0.028m, Nav.OdoTrip.Km);
        });

        [Fact]
        public async Task UndoAdjustListsTheStageAdjustsAndUndoesTheChosenOne()
        {
            AppResources();
            var stage = Nav.StageNavigator.Stage;
            string name = stage.Name;
            // Two adjusts and one non-adjust row, created one second apart; only the adjusts
            // should be listed, newest first.
            var logs = new[] { ("Lap +50", 50, true), ("Btn -20", -20, true), ("+0.4", 0, false) }
                .Select((l, i) => new LogTime { Stage = "undo", TimeToIdeal = l.Item1, AdjustValue = l.Item2, IsAdjust = l.Item3, CreatedAt = DateTimeService.Now.AddSeconds(i) })
                .ToList();
            // The saves run concurrently, and their Ids are used in finally to remove the rows
            // again.
            await Task.WhenAll(logs.Select(MainService.LogsDb.SaveLogTimeAsync));
            try
            {
                // The popup lists the logs of the current stage name, so the stage is renamed to
                // match the saved rows.
                stage.Name = "undo";
                SfUndoAdjust popup = null;
                await OnMain(() => { popup = new SfUndoAdjust(); popup.Show(); popup.PopulateList(); });
                var list = All(popup.PopupView).OfType<CollectionView>().Single();
                var items = list.ItemsSource.Cast<LogTime>().ToList();
                // Btn -20 was created a second after Lap +50, so it comes first; the +0.4 row is
                // left out because its IsAdjust is false.
                Assert.Equal(new[] { "Btn -20", "Lap +50" }, items.Select(i => i.TimeToIdeal));

                decimal km = Nav.OdoTrip.Km;
                // Undoing Lap +50 takes its 50 m off the trip and closes the popup.
                await OnMain(() => { list.SelectedItems.Add(items[1]); ButtonIn(popup.PopupView, "OK").SendClicked(); });
                Assert.Equal((km - 0.050m, false), (Nav.OdoTrip.Km, popup.IsOpen));
            }
            finally
            {
                stage.Name = name;
                logs.ForEach(l => MainService.LogsDb.RemoveOneLogsAdjustsToAlerts(l.Id.Value));
            }
        }

        [Fact]
        public async Task DrawNotesSavesTheDrawnStrokeBesideTheRoadbookImages()
        {
            // The image is expected in the rbk folder under the root, named from the line's
            // RefNumber 7 padded to four digits.
            string file = Path.Combine(CrossSystemIO.Instance.PathCombineWithRootDir("rbk"), "note_0007.png");
            DrawNotes notes = null;
            await OnMain(() =>
            {
                notes = new DrawNotes();
                var canvas = notes.FindByName<SKCanvasView>("canvasView");
                // The canvas is laid out 200 by 100, and the saved image is expected to be 200
                // wide.
                canvas.Layout(new Rectangle(0, 0, 200, 100));
                notes.OpenDialog(new RoadBookLine { RefNumber = 7 });
                var grid = (Grid)canvas.Parent;
                var touch = grid.Effects.OfType<TouchEffect>().Single();
                void Stroke(int from, int to)
                {
                    // One touch presses at from, moves to to and is released there, all on the row
                    // y = 50 with touch id 1.
                    foreach (var (type, x) in new[] { (TouchActionType.Pressed, from), (TouchActionType.Moved, to), (TouchActionType.Released, to) })
                        touch.OnTouchAction(grid, new TouchActionEventArgs(1, type, new Point(x, 50)));
                }
                void Tap(string name) => ((TapGestureRecognizer)notes.FindByName<View>(name).GestureRecognizers.Single()).SendTapped(notes.FindByName<View>(name));
                // The first stroke, in the starting colour, runs from x 20 to x 180.
                Stroke(20, 180);
                // The eraser, at a smaller size, clears the stroke's middle.
                Tap("btnColorErase");
                Tap("btnSizeM");
                Stroke(90, 110);
                // OK saves the drawing to the file and hides the dialog.
                notes.FindByName<Button>("btnOk").SendClicked();
            });
            await Settle();
            Assert.False(notes.IsVisible);
            using (var png = SKBitmap.Decode(file))
            {
                var stroke = png.GetPixel(50, 50);
                // At x 50 only the first stroke was drawn: a strong red with no green.
                Assert.True(png.Width == 200 && stroke.Red > 200 && stroke.Green == 0 && stroke.Alpha > 0);
                // Above the stroke, and at x 100 where the eraser passed, the pixels are fully
                // transparent.
                Assert.Equal((0, 0), (png.GetPixel(100, 5).Alpha, png.GetPixel(100, 50).Alpha));
            }
        }

        [Fact]
        public void TulipBuilderBuildsItsImagesFromTapsAndResetClearsThem()
        {
            var tulip = new TulipBuilder();
            // Single requires exactly one view with that ClassId anywhere in the tree.
            View Spot(string id) => All(tulip).OfType<View>().Single(v => v.ClassId == id);
            void Tap(params string[] ids) => ids.ToList().ForEach(id => ((TapGestureRecognizer)Spot(id).GestureRecognizers.Single()).SendTapped(Spot(id)));
            Assert.False(Spot("imgBt-b0").IsVisible);
            // Choosing the entry a180 hides the a buttons and shows the b ones.
            Tap("imgBt-a180");
            Assert.True(Spot("imgBt-b0").IsVisible && !Spot("imgBt-a0").IsVisible);
            Tap("imgBt-b0", "imgBt-b90", "imgBt-b90");
            // Only a180 and b0 end up in the result; the two taps on b90 add nothing to it.
            Assert.Equal("imgT-a180,imgT-b0", tulip.GetTulipImages());

            // Reset sets the result to null and shows the a buttons again.
            tulip.Reset_Tapped(null, EventArgs.Empty);
            Assert.True(tulip.GetTulipImages() == null && Spot("imgBt-a0").IsVisible);
            var readOnly = new TulipBuilder { ReadOnly = true, Images = "imgT-a180,imgT-b0" };
            // A read-only builder given Images returns them as they are and shows none of its
            // buttons.
            Assert.Equal(("imgT-a180,imgT-b0", false), (readOnly.GetTulipImages(), All(readOnly).Any(v => v.ClassId?.StartsWith("imgBt-") == true && ((View)v).IsVisible)));
        }

        [Fact]
        public async Task PromptGivesTheTypedTextAndConfirmCallsBackWithTheAnswer()
        {
            AppResources();
            var typed = new List<string>();
            SfPrompt prompt = null;
            // The fourth argument, true, is what gives the numeric keyboard checked below, and
            // typed.Add receives the text on OK.
            await OnMain(() => { prompt = new SfPrompt("Radar", "Km/h", "80", true, typed.Add); prompt.Show(); });
            await Settle();
            var entry = All(prompt.PopupView).OfType<Entry>().Single();
            Assert.Equal((Keyboard.Numeric, "80"), (entry.Keyboard, entry.Text));
            var grid = entry.Parent;
            // The entry is changed and OK is clicked outside the main thread; OK closes the prompt
            // and hands back 75.
            entry.Text = "75";
            ButtonIn(prompt.PopupView, "OK").SendClicked();
            Assert.False(prompt.IsOpen);
            Assert.Equal(new[] { "75" }, typed);
            // Shown again, the prompt builds its own entry and leaves the first one where it was.
            await OnMain(prompt.Show);
            await Settle();
            Assert.Same(grid, entry.Parent);
            ButtonIn(prompt.PopupView, Texts.Cancel).SendClicked();

            var answers = new List<bool>();
            // The last two arguments are the button texts; the callback gets false for No and true
            // for Yes.
            var confirm = new SfConfirm("Reset", "Sure?", answers.Add, "Yes", "No");
            // The same confirm is shown twice, and each answer must close it.
            foreach (var button in new[] { "No", "Yes" })
            {
                confirm.Show();
                await Settle();
                ButtonIn(confirm.PopupView, button).SendClicked();
                await Settle();
                Assert.False(confirm.IsOpen);
            }
            Assert.Equal(new[] { false, true }, answers);
        }

        [Fact]
        public void TimeEntryIsFormattedAsTypedAndClearedWhenNotATime()
        {
            var entry = new Entry();
            // 11 is the length of the longest result, hh:mm:ss.ff.
            entry.TextChanged += (s, e) => EntryValidators.FormatValidateTime((Entry)s, e, 11);
            // Clears the entry, then types the keys one by one so that each keystroke goes through
            // the validator.
            string Type(string keys)
            {
                entry.Text = "";
                foreach (char c in keys) entry.Text += c;
                return entry.Text;
            }
            // Separators are inserted between digits and the ninth digit is dropped at 11
            // characters; a single digit before a separator gets a leading zero (1.5 gives 01:5,
            // 12:3.4 gives 12:03:4); 2599 does not make a time and ends empty.
            Assert.Equal(new[] { "12:34:56.78", "01:5", "12:03:4", "" }, new[] { "123456789", "1.5", "12:3.4", "2599" }.Select(Type));
            // Text set in one go is padded too: 1:23:45 becomes 01:23:45, while 1:2:3 becomes
            // 01:02:3 with its last field left as typed.
            Assert.Equal(new[] { "01:23:45", "01:02:3" }, new[] { "1:23:45", "1:2:3" }.Select(t => { entry.Text = t; return entry.Text; }));
        }

        [Fact]
        public void ConvertersFormatDecimalsAndColourRows()
        {
            var dec = new DecimalConverter();
            // Trailing zeros are dropped, so 2.50000 shows as 2.5 in the current culture, and null
            // gives an empty string.
            Assert.Equal(new object[] { 2.5m.ToString(), "" }, new object[] { 2.50000m, null }.Select(v => dec.Convert(v, null, null, null)));
            // ConvertBack reads a comma as the decimal point, gives null for empty text and 0 for
            // text that is no number.
            Assert.Equal(new object[] { 3.5m, null, 0 }, new[] { "3,5", "", "abc" }.Select(v => dec.ConvertBack(v, null, null, null)));

            var rows = new AlternateColorConverter();
            // Even rows are white and odd ones light grey, and a value that is not an int gives
            // null.
            Assert.Equal(new object[] { Color.White, Color.FromHex("#F2F2F2"), null }, new object[] { 4, 3, "3" }.Select(v => rows.Convert(v, null, null, null)));
            var logs = new LogTypeToColorConverter();
            // True gives orange, false white and null transparent.
            Assert.Equal(new object[] { Color.Orange, Color.White, Color.Transparent }, new object[] { true, false, null }.Select(v => logs.Convert(v, null, null, null)));
        }
    }
}
