using System;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Position of a well on a plate. The id has the form "A:1": the row letter (A is row 0), a
    /// colon and the column number counted from 1.
    /// </summary>
    public class WellCoordinate : IGridPostion
    {
        public WellCoordinate(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Parses an id such as "B:3" (row 1, column 2); a malformed id throws a FormatException.
        /// </summary>
        public WellCoordinate(string positionID)
        {
            PositionID = positionID;
        }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }

        public string PositionID
        {
            get { return ((char)('A' + RowIndex)).ToString() + ":" + (ColumnIndex + 1).ToString(); }
            set
            {
                var text = value.Trim().ToUpperInvariant();
                int colon = text.IndexOf(':');
                if (colon != 1 || !char.IsLetter(text[0]))
                    throw new FormatException(string.Format("'{0}' is not a well position", value));
                RowIndex = text[0] - 'A';
                ColumnIndex = int.Parse(text.Substring(colon + 1)) - 1;
            }
        }

        /// <summary>
        /// Orders by row, then by column.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as IGridPostion;
            if (other == null)
                return 1;
            return RowIndex != other.RowIndex ? RowIndex.CompareTo(other.RowIndex) : ColumnIndex.CompareTo(other.ColumnIndex);
        }

        public object Clone()
        {
            return new WellCoordinate(RowIndex, ColumnIndex);
        }

        public override string ToString()
        {
            return PositionID;
        }
    }
}
