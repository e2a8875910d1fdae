namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents that an item store of storage
    /// </summary>
    public interface IContainerItem
    {
        /// <summary>
        /// Gets or sets the stored object of the item
        /// </summary>
        object Content { get; set; }
    }

    /// <summary>
    /// Provides containner for stored object
    /// </summary>
    /// <typeparam name="T">The type of the stored object</typeparam>
    public interface IContainerItem<T>
    {
        /// <summary>
        /// Gets or sets the content with type T
        /// </summary>
        T Content { get; set; }
    }
}
