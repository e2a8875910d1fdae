using System.Drawing;

using Valvabex.Generics.Imaging;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valtara.OrcaFlash4LT
{
    /// <summary>
    /// Represents the system's default configurations acquired from the vendor's documentation
    /// </summary>
    public class OrcaFlashRequestDefault : CaptureDeviceRequest
    {
        /// <summary>
        /// Default values
        /// </summary>
        public OrcaFlashRequestDefault()
        {
            // set defaults
            this.BulkCapture = false;
            // This is a full-sensor crop and must stay in step with the Dimensions of the proxy.
            this.Crop = new Rectangle(0, 0, 2048, 2048);
            this.Rotate = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            this.Binning = new Size(1, 1);
            this.CapturePath = System.IO.Path.GetTempPath();
            this.FrameCount = 1;
            this.Duration = System.TimeSpan.FromMilliseconds(500);
            this.Interval = System.TimeSpan.FromMilliseconds(0);
        }

        /// <summary>
        /// Apply defaults over an existing capture request
        /// </summary>
        public void Apply(ICaptureDeviceRequest Other)
        {
            // Rectangle.Empty means all zeros. Any other rectangle, even one with zero size, is
            // kept as given.
            if (Other.Crop == Rectangle.Empty)
                Other.Crop = this.Crop;

            // Only a 0 by 0 binning is replaced; a partly zero size passes through.
            if (Other.Binning == System.Drawing.Size.Empty)
                Other.Binning = this.Binning;
        }
    }
}
