using System;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// An interface that represents a position usedd to store and manage an IWellCollection
    /// </summary>
    public interface IPosition : IComparable, ICloneable
    {
        /// <summary>
        /// Gets or sets the current PositionID 
        /// </summary>
        string PositionID { get; set; }
    }
}
