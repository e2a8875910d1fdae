/*
 * Writable capture settings for crop, rotate/flip, binning, bulk mode and output path.
 * ICaptureDeviceProperties extends them with read-only device data.
 */
using System.Drawing;

namespace Valvabex.Generics.Imaging.Interfaces
{
    public interface ICaptureDeviceConfiguration
    {
        Rectangle Crop { get; set; }
 
        RotateFlipType Rotate { get; set; }
 
        Size Binning { get; set; }

        bool BulkCapture { get; set; }

        string CapturePath { get; set; }
    }
}
