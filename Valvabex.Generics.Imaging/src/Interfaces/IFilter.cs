using System.Drawing;
using DC = System.Runtime.Serialization;

namespace Valvabex.Generics.Imaging.Interfaces
{
    /// <summary>
    /// Image Processing Interface
    /// </summary>
    public interface IFilter : IIdentifiableName, IInitializable, IExecutable, IRefreshable
    {
        /// <summary>
        /// Filter properties
        /// </summary>
        IParameters Properties { get; set; }

        /// <summary>
        /// Filter input
        /// </summary>
        Bitmaps Source { get; set; }

        /// <summary>
        /// Filter output
        /// </summary>
        Bitmaps Processed { get; }
    }
}
