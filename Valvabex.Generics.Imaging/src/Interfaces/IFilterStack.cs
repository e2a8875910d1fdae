using System.Collections.Generic;

namespace Valvabex.Generics.Imaging.Interfaces
{
    /// <summary>
    /// Container for many filters
    /// </summary>
    public interface IFilterStack : IFilter
    {
        /// <summary>
        /// Collection of filters to execute in sequence
        /// </summary>
        List<IFilter> Filters { get; }
    }
}
