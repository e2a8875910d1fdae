namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents an item that can be selected from an IWellCollection
    /// </summary>
    public interface ISelectableItem
    {
        /// <summary>
        /// Gets or sets the current selection state of the item 
        /// </summary>
        bool IsSelected { get; set; }
    }
}
