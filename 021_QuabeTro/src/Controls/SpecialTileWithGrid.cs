/*
 * Plain data holders for placing views in a grid: one pairs a tile view and an index with its cell
 * and spans, the other holds cell and spans alone.
 */
using System;
using Xamarin.Forms;

namespace QuabeTro.Controls
{
    public class TilesWithGridParameter
    {
        public View Tile { get; set; }
        public int Index { get; set; }
        public int Column { get; set; }
        public int ColumnSpan { get; set; }
        public int Row { get; set; }
        public int RowSpan { get; set; }
    }

    public class GridParameter
    {
        public int Column { get; set; }
        public int ColumnSpan { get; set; }
        public int Row { get; set; }
        public int RowSpan { get; set; }
    }
}
