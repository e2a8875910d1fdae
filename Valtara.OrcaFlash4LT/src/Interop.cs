/*
 * Declares the native entry points of the camera library for managed code. Each static extern
 * binds to the export of the same name in OrcaFlash4.0LT.dll, and nothing here checks or converts
 * results. String data crosses the boundary only as raw IntPtr values, so callers allocate,
 * convert and free that memory themselves. The int results are handed back unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Valtara.OrcaFlash4LT
{
    static class Interop
    {
        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "Initialize")]
        public static extern int Initialize();

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "Terminate")]
        public static extern int Terminate();

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "Open")]
        public static extern int Open();

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "Close")]
        public static extern int Close();

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "GetStatus")]
        public static extern int GetStatus();

        /// <summary>
        /// Writes into a buffer that the caller owns, of sBufSize bytes, and returns nothing.
        /// OrcaFlashProperties.GetModelInfo allocates and frees a 256-byte buffer for each call.
        /// </summary>
        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "GetModelInfo")]
        public static extern void GetModelInfo(int iPropertyID, IntPtr sBuf, int sBufSize);

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "GetCaptureWidth")]
        public static extern int GetCaptureWidth();

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "GetCaptureHeight")]
        public static extern int GetCaptureHeight();

        /// <summary>
        /// Takes an unmanaged pointer rather than a string, so the caller must marshal the path and
        /// keep that memory valid for the call.
        /// </summary>
        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "SetCapturePath")]
        public static extern void SetCapturePath(IntPtr sPath);

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "SetCaptureBinning")]
        public static extern void SetCaptureBinning(int iWidth, int iHeight);

        /// <summary>
        /// A bool parameter with no MarshalAs attribute is marshaled as a 4-byte Win32 BOOL by
        /// default. This holds for each of the bool setters below.
        /// </summary>
        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "SetCaptureFrameJitterFix")]
        public static extern void SetCaptureFrameJitterFix(bool bTurnOn);

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "SetCaptureBinningInHardware")]
        public static extern void SetCaptureBinningInHardware(bool BinInHardware);

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "SetCaptureReadoutSpeedIsFast")]
        public static extern void SetCaptureReadoutSpeedIsFast(bool FastRead);

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "SetCaptureRollingshutter")]
        public static extern void SetCaptureRollingshutter(bool bTurnOn);

        /// <summary>
        /// Passes the exposure as a double and the frame count as an int, and hands back the native
        /// int result unchanged.
        /// </summary>
        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "Capture")]
        public static extern int Capture(Double ExposureDuration, int FrameCount);

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "Abort")]
        public static extern int Abort();

        [DllImport("OrcaFlash4.0LT.dll", EntryPoint = "GetTemperature")]
        public static extern double GetTemperature();
    }
}
