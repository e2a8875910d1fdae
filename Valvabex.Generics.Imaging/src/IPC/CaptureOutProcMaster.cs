/*
 * Writes a capture request into a temporary file as named switches, then waits for the other side
 * through the base class, turning any wait failure into an exception tagged with a capture device
 * error code. The constructor writes every switch before any caller can wait.
 */
using System;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging.IPC
{
    public class CaptureOutProcMaster : OutProcMaster
    {
        /// <summary>
        /// GetTempFileName creates a new empty file on disk, so each instance gets its own exchange
        /// file.
        /// </summary>
        public CaptureOutProcMaster(CaptureDeviceRequest CaptureRequest)
            : base(System.IO.Path.GetTempFileName())
        {
            // The switch names written here must match those read by CameraOutProcSlave, along
            // with their value types.
            Set(OutProcState.Write, "-bin", CaptureRequest.Binning.AsArray());
            Set(OutProcState.Write, "-bulk", CaptureRequest.BulkCapture);
            Set(OutProcState.Write, "-path", CaptureRequest.CapturePath);
            Set(OutProcState.Write, "-crop", CaptureRequest.Crop.AsArray());
            Set(OutProcState.Write, "-duration", CaptureRequest.Duration);
            Set(OutProcState.Write, "-count", CaptureRequest.FrameCount);
            Set(OutProcState.Write, "-interval", CaptureRequest.Interval);
            // The rotation is written as its integer value rather than its name.
            Set(OutProcState.Write, "-rotate", (int)CaptureRequest.Rotate);
        }

        public override void WaitOne(Func<bool> AssertBreak = null, TimeSpan? Timeout = null)
        {
            try
            {
                base.WaitOne(AssertBreak, Timeout);
            }
            catch (TimeoutException e2)
            {
                // A timeout is rethrown as a TimeoutException tagged CaptureDeviceTimeout; the
                // original stack trace is not kept.
                var e = new TimeoutException(e2.Message);
                e.AttachData(new ExceptionMetaData()
                {
                    ExceptionCode = CaptureDeviceExceptionCode.CaptureDeviceTimeout.ToString()
                });
                throw e;
            }
            catch (Exception e2)
            {
                // Any other failure becomes an InvalidOperationException tagged
                // CaptureDeviceFailure, keeping only the message and not the original exception.
                var e = new InvalidOperationException(e2.Message);
                e.AttachData(new ExceptionMetaData()
                {
                    ExceptionCode = CaptureDeviceExceptionCode.CaptureDeviceFailure.ToString()
                });
                throw e;
            }
        }
    }
}
