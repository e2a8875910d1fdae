using System.Collections.Generic;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents a collection of IPosition
    /// </summary>
    public interface ICoordinateCollection : IEnumerable<IPosition>
    {
        /// <summary>
        /// Indexer 
        /// </summary>
        /// <param name="position">position id</param>
        /// <returns>position by position id</returns>
        IPosition GetPosition(string position);

        /// <summary>
        /// Contains position
        /// </summary>
        bool Contains(string position);
    }
}
