/*
 * Builds a capture request for an out-of-process camera worker from named switches that the base
 * class reads. Each value is cast to its expected type.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.Serialization.Json;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Imaging.Extensions;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging.IPC
{
    public class CameraOutProcSlave : OutProcSlave
    {
        /// <summary>
        /// Passes the file name and a ten-second TimeSpan to the base constructor before any switch
        /// is read.
        /// </summary>
        public CameraOutProcSlave(string Filename)
            : base(Filename, TimeSpan.FromSeconds(10))
        {
            // Each Get result is cast directly. A value of the wrong type throws
            // InvalidCastException, and a null unboxed to a value type throws
            // NullReferenceException.
            Request = new CaptureDeviceRequest()
            {
                Binning = ((int[])Get("-bin")).AsSize(),
                BulkCapture = (bool)Get("-bulk"),
                CapturePath = (string)Get("-path"),
                Crop = ((int[])Get("-crop")).AsRectangle(),
                Duration = (TimeSpan)Get("-duration"),
                FrameCount = (int)Get("-count"),
                Interval = (TimeSpan)Get("-interval"),
                Rotate = (RotateFlipType)Get("-rotate")
            };
        }

        /// <summary>
        /// The private setter means the request is fixed once the constructor finishes.
        /// </summary>
        public Generics.Imaging.Interfaces.ICaptureDeviceRequest Request
        {
            get;
            private set;
        }
    }
}
