using System.Collections.Generic;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents an generic keyed collection
    /// </summary>
    public interface IWellCollection : IEnumerable<IPositionedItem>
    {
        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="position">position id</param>
        /// <returns>postioned item from position id</returns>
        IPositionedItem GetItem(string position);

        /// <summary>
        /// Determines weater a specified position is in the WellCollection
        /// </summary>
        bool Contains(string position);
    }
}
