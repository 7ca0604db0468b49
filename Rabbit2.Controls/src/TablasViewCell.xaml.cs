/*
 * Shows one TablaLine as a row with its distance, its time and a marker for lines already passed,
 * and keeps these in step with the item's PropertyChanged events. Each new binding context moves
 * the subscription from the previous item to the new one and replaces the row's tap recognizer. A
 * double tap on the row runs a command that passes the line to the line's own OnLineDoubleTap
 * handler.
 */
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TablasViewCell : ContentView
    {
        /// <summary>
        /// The item currently subscribed to, kept so the next binding change can unsubscribe it.
        /// </summary>
        TablaLine boundItem;

        public TablasViewCell()
        {
            InitializeComponent();
            Line_DoubleTapped = new Command(Line_DoubleTappedCommand);
            if (lblKm != null)
            {
                SetFontSizes();
            }
        }

        private void SetFontSizes()
        {
            if (lblKm != null && AppSettings.ListRoadBookRowHeight > 0)
            {
                // The font is 30% of the row height, so a height of 40 gives size 12; a height of
                // zero or less keeps the XAML size.
                this.lblKm.FontSize = AppSettings.ListRoadBookRowHeight * .3;
                this.lblTime.FontSize = AppSettings.ListRoadBookRowHeight * .3;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (boundItem != null)
            {
                boundItem.PropertyChanged -= Item_PropertyChanged;
            }
            TablaLine item = boundItem = this.BindingContext as TablaLine;
            if (item != null)
            {
                // With Work10m a Km of 12.3456 shows as "12.35", otherwise as "12.346".
                this.lblKm.Text = item.Km.ToString("f" + (AppSettings.Work10m ? "2" : "3"));
                // One tenth digit only: 1:02:03.45 shows as "01:02:03.4"; a zero time shows
                // "00:00:00.0" here, not the placeholder the change handler uses.
                this.lblTime.Text = item.Time.ToString(@"hh\:mm\:ss\.f");

                this.passedEffect.IsVisible = item.IsPassed;

                // Subscribes on every non-null binding context; the item shown before is
                // unsubscribed above.
                item.PropertyChanged += Item_PropertyChanged;

                //DoubleTap
                while (layoutLine.GestureRecognizers.Count > 0)
                {
                    // Clearing all recognizers keeps a reused cell from firing the command with
                    // the item it showed before.
                    layoutLine.GestureRecognizers.RemoveAt(0);
                }

                // The parameter is fixed to the item bound at this moment.
                layoutLine.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = this.Line_DoubleTapped,
                    CommandParameter = this.BindingContext,
                    NumberOfTapsRequired = 2
                });
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // TablaLine.Time changes on the clock tick, off the main thread; labels change on it.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reads BindingContext when the queued action runs, not the sender, so a context
                // cleared in between updates nothing.
                TablaLine item = this.BindingContext as TablaLine;
                if (item != null)
                {
                    if (e.PropertyName == "Km")
                    {
                        this.lblKm.Text = item.Km.ToString("f" + (AppSettings.Work10m ? "2" : "3"));
                    }

                    if (e.PropertyName == "Time")
                    {
                        if (item.Time != System.TimeSpan.Zero)
                        {
                            this.lblTime.Text = item.Time.ToString(@"hh\:mm\:ss\.f");
                        }
                        else
                        {
                            this.lblTime.Text = "??:??:??";
                        }
                    }

                    if (e.PropertyName == "IsPassed")
                    {
                        this.passedEffect.IsVisible = item.IsPassed;
                    }
                }
            });
        }

        public ICommand Line_DoubleTapped { get; set; }

        /// <summary>
        /// The parameter is the cell's TablaLine; any other type throws InvalidCastException.
        /// </summary>
        private void Line_DoubleTappedCommand(object obj)
        {
            TablaLine line = (TablaLine)obj;
            // The line itself is the sender and the event args are null; nothing happens if no
            // handler is set.
            line.OnLineDoubleTap?.Invoke(line, null);
        }
    }
}
