namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents an item that can be added to the IWellCollection
    /// </summary>
    public interface IPositionedItem
    {
        /// <summary>
        /// Gets or sets the current position associated with the IPositionedItem
        /// </summary>
        IPosition Position { get; set; }

        /// <summary>
        /// Gets or sets the current stored object
        /// </summary>
        object Content { get; set; }
    }

    /// <summary>
    /// Represents an item positioned in an IWellCollection associated with an position, applying direct access to the ParentItem and Content.
    /// </summary>
    /// <typeparam name="T">The type of the ParentItem of the WellItem</typeparam>
    public interface IPositionedItem<T>
    {
        /// <summary>
        /// Gets or sets the current position associated with the WellItem within an IWellCollection
        /// </summary>
        IPosition Position { get; set; }

        /// <summary>
        /// Gets or sets the current ParentItem of the Item
        /// </summary>
        T Content { get; set; }
    }
}
