using System;

namespace Valvabex.Generics.Imaging.Interfaces
{
    public interface ICaptureDevice : ICaptureDeviceProperties, IDisposable, IFlowControl, IInitializable
    {
        CaptureMode Mode { get; }

        event EventHandler<CaptureFrameArgs> OnFrame;

        event EventHandler<CaptureStatusArgs> OnStatus;

        /// <summary>
        /// Synchronous capture using the specified exposure settings
        /// </summary>
        /// <param name="Exposure">settings for exposure</param>
        /// <returns>raw capture</returns>
        ushort[][] Capture(IExposure Exposure);
        /// <summary>
        /// Lifetime is a second TimeSpan next to the exposure settings; no result is returned, so
        /// frames presumably arrive through OnFrame.
        /// </summary>
        void Capture(IExposure Exposure, TimeSpan Lifetime);
        /// <summary>
        /// Streaming capture also returns nothing; the FrameCount in the exposure sets how many
        /// frames are taken.
        /// </summary>
        void Capture(IExposureStreaming Exposure);

        void Terminate();
    }
}
