using System;

namespace Valvabex.Generics.Imaging
{
    /// <summary>
    /// One captured frame relayed by a capture device; FrameIndex counts from 1.
    /// </summary>
    public class CaptureFrameArgs : EventArgs
    {
        public ushort[][] RawImage { get; set; }

        public int FrameIndex { get; set; }
    }

    /// <summary>
    /// Status properties relayed by a capture device.
    /// </summary>
    public class CaptureStatusArgs : EventArgs
    {
        public IParameters Status { get; set; }
    }
}
