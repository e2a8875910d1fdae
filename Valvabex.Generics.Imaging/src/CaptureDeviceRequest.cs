/*
 * Flattens a device configuration and an exposure into one object that carries crop, rotation,
 * binning, bulk capture and capture path beside the inherited duration, interval and frame count.
 */
using System;
using System.Drawing;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging
{
    /// <summary>
    /// Capture request handed to a capture host; taken from a device's configuration and an exposure.
    /// </summary>
    public class CaptureDeviceRequest : ExposureStreaming, ICaptureDeviceRequest
    {
        public CaptureDeviceRequest() { }

        /// <summary>
        /// Takes each value once, so changing Device or Exposure afterwards does not change the
        /// request. The parameterless constructor leaves every property at its default.
        /// </summary>
        public CaptureDeviceRequest(ICaptureDeviceConfiguration Device, IExposureStreaming Exposure)
        {
            Crop = Device.Crop;
            Rotate = Device.Rotate;
            Binning = Device.Binning;
            BulkCapture = Device.BulkCapture;
            CapturePath = Device.CapturePath;
            Duration = Exposure.Duration;
            Interval = Exposure.Interval;
            FrameCount = Exposure.FrameCount;
        }

        public Rectangle Crop { get; set; }

        public RotateFlipType Rotate { get; set; }

        public Size Binning { get; set; }

        public bool BulkCapture { get; set; }

        public string CapturePath { get; set; }
    }
}
