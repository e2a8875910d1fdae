using System.Drawing;

namespace Valvabex.Generics.Imaging.Interfaces
{
    /// <summary>
    /// Read-only properties of a capture device
    /// </summary>
    public interface ICaptureDeviceProperties : ICaptureDeviceConfiguration
    {
        /// <summary>
        /// Propeties packet for hardware depedant specifics
        /// </summary>
        IParameters Properties { get; }

        /// <summary>
        /// Dimensions of the capture device
        /// </summary>
        Size Dimensions { get; }
    }
}
