/*
 * Turns the frame files the camera writes into ushort[][] arrays and feeds them to the capture
 * code. OrcaFlashFrame loads one file, scaled to the device dimensions divided by the binning,
 * then rotates, flips and crops it using the device's properties and rejects results that look
 * malformed. OrcaFlashFrameCollector polls a capture directory on a background task and reads
 * Frame.N once Frame.N+1 exists. It records each result as LastFrame and passes non-null frames to
 * a callback until Abort stops the loop. File names follow GetFilename, and both classes can
 * delete files once read.
 */
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Imaging.Interfaces;
using Valvabex.Generics.Imaging;
using System;
using System.IO;
using System.Drawing;

namespace Valtara.OrcaFlash4LT
{
    public class OrcaFlashFrame : IRefreshable
    {
        ILog m_Log = Log.Initialize();

        /// <summary>
        /// Filename and Device are checked first. With AutoRefresh the file is read here, and with
        /// AutoDeleteSource that read also deletes it.
        /// </summary>
        public OrcaFlashFrame(string Filename, ICaptureDeviceProperties Device, bool AutoRefresh = true, bool AutoDeleteSource = true)
        {
            this.Source = Validations.NotNullNorEmpty(Filename, "Filename");
            this.m_Device = Validations.NotNull(Device, "Device");
            this.m_AutoDeleteSource = AutoDeleteSource;
            if (AutoRefresh)
                Refresh();
        }

        public OrcaFlashFrame(string CapturePath, int Index, ICaptureDeviceProperties Device, bool AutoRefresh = true, bool AutoDeleteSource = true)
            : this(GetFilename(CapturePath, Index), Device, AutoRefresh, AutoDeleteSource)
        {
        }

        /// <summary>
        /// Filename of source capture
        /// </summary>
        protected string Source { get; private set; }
        
        /// <summary>
        /// Index of frame taken from the source file extension (0 if it cannot be read)
        /// </summary>
        public int Index 
        {
            get
            {
                try
                {
                    // For C:\Temp\Frame.12 the extension ".12" gives 12.
                    return Convert.ToInt32(Path.GetExtension(Source).TrimStart('.'));
                }
                catch
                {
                    return 0;
                }
            }
        }

        bool m_AutoDeleteSource = true;

        ICaptureDeviceProperties m_Device;

        /// <summary>
        /// Scaled, rotated, cropped frame data capture
        /// </summary>
        ushort[][] m_Frame;

        public UInt16[][] Frame
        {
            get
            {
                lock (this)
                {
                    return m_Frame;
                }
            }
        }

        public virtual void Refresh()
        {
            lock (this)
            {
                try
                {
                    // A missing file leaves Frame unchanged. An empty file also leaves it
                    // unchanged, but because the return happens inside the try, the finally still
                    // runs and deletes it when auto-delete is on.
                    if (!File.Exists(Source)) return;
                    var SourceInfo = new FileInfo(Source);
                    if (SourceInfo.Length == 0) return;

                    int X = m_Device.Binning.Width;
                    int Y = m_Device.Binning.Height;
                    // Scale is the device dimensions divided by the binning: 2048x2048 with 2x2
                    // binning loads the file at 1024x1024. A zero binning dimension throws
                    // DivideByZeroException, which the catch turns into a null frame.
                    var Scale = new Size(m_Device.Dimensions.Width / X,m_Device.Dimensions.Height / Y);

                    var Raw = BitmapExtensions.FromFile(Source, Scale, 0);
                    var Adjusted = Raw.RotateFlip(m_Device.Rotate);
                    var Bounds = m_Device.Crop;
                    // The crop is clipped to the full device dimensions, not to the scaled size: a
                    // crop of (1900,0,400,100) becomes (1900,0,148,100).
                    Bounds.Intersect(new Rectangle(Point.Empty,m_Device.Dimensions));
                    m_Frame = Adjusted.Crop(Bounds);
                }
                catch (Exception ex)
                {
                    // We allow null capture to work through image capture collection; will be ignored there
                    m_Frame = null;
                    m_Log.Error("Frame capture error",ex);
                }
                finally
                {
                    // The source is deleted whether the read succeeded or not, so a failed or
                    // rejected frame can't be read again. After that, results with no rows or more
                    // than 2048, or whose first row is empty or longer than 2048, become null;
                    // only the first row's length is checked.
                    if (m_AutoDeleteSource && File.Exists(Source)) File.Delete(Source);
                    if(m_Frame != null)
                    {
                        /* OrcaFlash may produce malformed capture images under heavy load; reject empty or oversized ones
                         */
                        if (m_Frame.Length == 0 || m_Frame.Length > 2048)
                            m_Frame = null;
                        else if (m_Frame[0].Length == 0 || m_Frame[0].Length > 2048)
                            m_Frame = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds CapturePath, a backslash, then Frame.Index: C:\Temp and 3 give C:\Temp\Frame.3.
        /// </summary>
        public static string GetFilename(string CapturePath, int Index)
        {
            return string.Format("{0}\\Frame.{1}", Path.Combine(CapturePath), Index);
        }

        /// <summary>
        /// Deletes every file matching Frame.* in CapturePath; Directory.GetFiles throws
        /// DirectoryNotFoundException when the directory doesn't exist.
        /// </summary>
        public static void FlushAll(string CapturePath)
        {
            foreach(var CapturedFile in Directory.GetFiles(Path.Combine(CapturePath), "Frame.*"))
            {
                File.Delete(CapturedFile);
            }
        }
    }

    public class OrcaFlashFrameCollector
    {
        public TimeSpan RefreshInterval { get; set; }

        ILog m_Log = Log.Initialize();

        public OrcaFlashFrameCollector(string Path, ICaptureDeviceProperties Properties)
        {
            m_CapturePath = Path;
            m_CaptureProperties = Properties;
            // Sleep between directory checks while the next frame file hasn't appeared.
            RefreshInterval = TimeSpan.FromMilliseconds(10);
        }

        ~OrcaFlashFrameCollector()
        {
            Abort();
        }

        /// <summary>
        /// Sets the stop flag and waits up to 30 seconds for the loop task, passing the result to
        /// Validations.IsTrue with an "Abort timed out" message. The task and flag are then cleared
        /// so Execute can run again. With no running task it returns at once.
        /// </summary>
        public void Abort()
        {
            if (m_FrameCaptureTask == null) return;
            m_Aborted = true;
            Validations.IsTrue(m_FrameCaptureTask.Wait(TimeSpan.FromSeconds(30)), "Abort timed out");
            m_FrameCaptureTask = null;
            m_Aborted = false;
        }

        string m_CapturePath;

        ICaptureDeviceProperties m_CaptureProperties;

        System.Threading.Tasks.Task m_FrameCaptureTask;

        bool m_Aborted = false;

        public ushort[][] LastFrame { get; set; }

        public void Execute(Action<ushort[][], int> RelayFrame, bool AutoDeleteOnRelay)
        {
            // Clears old frame files first, so the loop's numbering starts fresh at Frame.0.
            OrcaFlashFrame.FlushAll(m_CapturePath);
            System.GC.Collect();
            // Index names the next file to read. When Frame.Index+1 isn't there yet, the task
            // sleeps RefreshInterval and checks again. The stop flag is tested after each pass, so
            // at least one pass always runs, and files still unread when Abort is called stay
            // unread.
            m_FrameCaptureTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                int Index = 0;
                do
                {
                    var Source = OrcaFlashFrame.GetFilename(m_CapturePath, Index);
                    if (File.Exists(OrcaFlashFrame.GetFilename(m_CapturePath, Index + 1)))
                    {
                        try
                        {
                            // Index moves on before the read, and the relayed index is 1-based:
                            // Frame.0 is relayed as 1, and the loop then waits for Frame.2 before
                            // reading Frame.1. A null result from a missing, empty, unreadable or
                            // rejected file is logged and not relayed, but it still replaces
                            // LastFrame.
                            int RelayIndex = Index = Index + 1;
                            var Frame = new OrcaFlashFrame(Source, m_CaptureProperties, true, AutoDeleteOnRelay);
                            LastFrame = Frame.Frame;
                            if (LastFrame != null)
                                RelayFrame(LastFrame, RelayIndex);
                            else
                                m_Log.DebugFormat("Null frame {0} ignored", Index);
                        }
                        catch (Exception ex)
                        {
                            m_Log.Warn("Frame processing error: '{0}'", ex);
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(RefreshInterval);
                    }
                }
                while (!m_Aborted);
            });
        }
    }
}
