 /*
  * Holds a visible-child count, a cell size and row and column counts as one value whose
  * properties can be set only by the constructor.
  */
 using Microsoft.AppCenter.Analytics;
using Rabbit2.Services.Models;
using Xamarin.Forms;

namespace Rabbit2.Controls
{
    struct LayoutData
    {
        /// <summary>
        /// Chaining to this() zero-fills the struct first, so the private auto-property setters may
        /// run on it.
        /// </summary>
        public LayoutData(int visibleChildCount, Size cellSize, int rows, int columns)
            : this()
        {
            VisibleChildCount = visibleChildCount;
            CellSize = cellSize;
            Rows = rows;
            Columns = columns;
        }

        public int VisibleChildCount { private set; get; }
        public Size CellSize { private set; get; }
        public int Rows { private set; get; }
        public int Columns { private set; get; }
    }
}
