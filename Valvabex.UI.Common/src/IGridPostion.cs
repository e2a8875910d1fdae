using System;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// An interface that represent and Grid like position
    /// </summary>
    public interface IGridPostion : IPosition, IComparable, ICloneable
    {
        /// <summary>
        /// Gets or sets the current grid row index
        /// </summary>
        int RowIndex { get; set; }
        /// <summary>
        /// Gets or sets the current grid column index
        /// </summary>
        int ColumnIndex { get; set; }
    }
}
