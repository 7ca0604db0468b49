using System;
using Xamarin.Forms;

namespace TouchTracking
{
    /// <summary>
    /// One touch report: Id tells fingers apart, Location is in the view's units.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location)
        {
            Id = id;
            Type = type;
            Location = location;
        }

        public long Id { private set; get; }

        public TouchActionType Type { private set; get; }

        public Point Location { private set; get; }
    }
}
