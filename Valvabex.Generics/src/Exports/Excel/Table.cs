using System;
using System.Drawing;

namespace Valvabex.Generics.Exports.Excel
{
    /// <summary>
    /// A plate grid for AddTable: Data[row, column], with header and optional cell colours.
    /// </summary>
    public class Table
    {
        public Table()
        {
            HeaderBackground = Color.LightGray;
        }

        public double?[,] Data { get; set; }
        public double RowHeight { get; set; }
        public Color HeaderBackground { get; set; }

        /// <summary>
        /// When set, data cells are shaded from white (lowest value) to this colour (highest value).
        /// </summary>
        public Color? CellBackground { get; set; }
    }

    /// <summary>
    /// Gives the background of each data cell of a table, in row order.
    /// </summary>
    internal class CellColorMap
    {
        private readonly Table m_Table;
        private readonly double m_Min, m_Max;
        private int m_Index;

        public CellColorMap(Table table)
        {
            m_Table = table;
            m_Min = double.MaxValue;
            m_Max = double.MinValue;
            foreach (var value in table.Data)
                if (value.HasValue)
                {
                    m_Min = System.Math.Min(m_Min, value.Value);
                    m_Max = System.Math.Max(m_Max, value.Value);
                }
        }

        public Color Next()
        {
            int columns = m_Table.Data.GetLength(1);
            var value = m_Table.Data[m_Index / columns, m_Index % columns];
            m_Index++;
            var color = m_Table.CellBackground.Value;
            if (!value.HasValue) return Color.White;
            double ratio = m_Max > m_Min ? (value.Value - m_Min) / (m_Max - m_Min) : 1.0;
            Func<int, int> blend = c => (int)(255 - (255 - c) * ratio);
            return Color.FromArgb(blend(color.R), blend(color.G), blend(color.B));
        }
    }
}
