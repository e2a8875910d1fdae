using System;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// The rectangle of wells between two corner wells, both included.
    /// </summary>
    public class WellRange : IPostionRange
    {
        public WellRange(WellCoordinate start, WellCoordinate end)
        {
            Start = start;
            End = end;
        }

        public WellCoordinate Start { get; set; }

        public WellCoordinate End { get; set; }

        public bool IsEmpty
        {
            get { return Start == null || End == null; }
        }

        /// <summary>
        /// The top-left and bottom-right wells.
        /// </summary>
        public WellCoordinateCollection Bounds
        {
            get
            {
                var bounds = new WellCoordinateCollection();
                if (!IsEmpty)
                {
                    bounds.Add(new WellCoordinate(Math.Min(Start.RowIndex, End.RowIndex), Math.Min(Start.ColumnIndex, End.ColumnIndex)));
                    bounds.Add(new WellCoordinate(Math.Max(Start.RowIndex, End.RowIndex), Math.Max(Start.ColumnIndex, End.ColumnIndex)));
                }
                return bounds;
            }
        }

        /// <summary>
        /// Every well of the rectangle, row by row.
        /// </summary>
        public WellCoordinateCollection GetPositions()
        {
            var positions = new WellCoordinateCollection();
            if (IsEmpty)
                return positions;
            for (int row = Math.Min(Start.RowIndex, End.RowIndex); row <= Math.Max(Start.RowIndex, End.RowIndex); row++)
                for (int column = Math.Min(Start.ColumnIndex, End.ColumnIndex); column <= Math.Max(Start.ColumnIndex, End.ColumnIndex); column++)
                    positions.Add(new WellCoordinate(row, column));
            return positions;
        }
    }
}
