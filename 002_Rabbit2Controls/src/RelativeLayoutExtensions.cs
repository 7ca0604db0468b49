using Xamarin.Forms;

namespace Rabbit2.Controls
{
    internal static class RelativeLayoutExtensions
    {
        /// <summary>
        /// Children.Add with Constraint arguments named x, y, width and height, as TulipBuilder
        /// calls it; Forms names these xConstraint, yConstraint, widthConstraint and
        /// heightConstraint.
        /// </summary>
        internal static void Add(this RelativeLayout.IRelativeList<View> children, View view, Constraint x, Constraint y, Constraint width, Constraint height)
        {
            children.Add(view, x, y, width, height);
        }
    }
}
