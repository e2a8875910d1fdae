using System;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Number of rows and columns of a plate.
    /// </summary>
    public class RectangularDimensions
    {
        public RectangularDimensions(int rowsCount, int columnsCount)
        {
            RowsCount = rowsCount;
            ColumnsCount = columnsCount;
        }

        public int RowsCount { get; set; }

        public int ColumnsCount { get; set; }
    }

    /// <summary>
    /// Standard plate layouts by well count; Custom takes its size from given dimensions.
    /// </summary>
    public enum PlateFormat
    {
        Custom,
        R6,
        R12,
        R24,
        R32,
        R96,
        R384
    }

    /// <summary>
    /// Old and new value of a changed property.
    /// </summary>
    public class PropertyValueChangedEventArgs<T> : EventArgs
    {
        public PropertyValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
