/*
 * Drives the camera through the native Interop calls. A capture first initializes the device if
 * needed and pushes the path and acquisition settings. It then starts an OrcaFlashFrameCollector
 * that reads frame files on a background task and hands each one to RelayCapturedFrame, and blocks
 * in Interop.Capture while a watcher task checks for a cross-process abort request. Mode is the
 * state shared by these parts: Uninitialized until Initialize succeeds, Streaming during a
 * capture, Abort while aborting, and Available otherwise. A busy file and an abort-request file in
 * the machine temp folder let a new instance stop another process's running capture.
 */
using log4net;
using Microsoft.Win32.SafeHandles;
using Valvabex.Generics;
using Valvabex.Generics.Imaging;
using Valvabex.Generics.Imaging.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;

namespace Valtara.OrcaFlash4LT
{
    public class OrcaFlash : ICaptureDevice, ICaptureDeviceProperties, ICaptureDeviceConfiguration, IDisposable, IFlowControl, IInitializable
    {
        ILog m_Log = Log.Initialize();

        /// <summary>
        /// Device-reported parameters. Initialize refreshes them, and AverageSignal is written per
        /// relayed frame and reset to 0 when a capture ends, aborts or the device terminates.
        /// </summary>
        OrcaFlashProperties m_Properties;

        /// <summary>
        /// Initializes reference properties collection
        /// </summary>
        public OrcaFlash()
        {
            // Constructing an instance claims the camera for this process. Unless cooperation is
            // disabled, this blocks for up to ten seconds while another process's capture is asked
            // to stop.
            if(!DisableCrossProcessCooperation)
                SignalTerminateCrossProcess();
            m_Properties = new OrcaFlashProperties(this);
        }

        /// <summary>
        /// Present while some process holds the camera; SignalTerminateCrossProcess writes it and
        /// Dispose deletes it.
        /// </summary>
        readonly string m_PathSignalBusy = Path.Combine(m_PathTemp,"OrcaFlash.Busy");

        /// <summary>
        /// Present while a new instance waits for a running capture to stop; the watcher task in
        /// Capture polls for it.
        /// </summary>
        readonly string m_PathSignalAbortReq = Path.Combine(m_PathTemp,"OrcaFlash.Abort");

        /// <summary>
        /// OrcaFlash4LT doesn't play well with parent processes that commence other unaware OrcaFlash devices
        /// This allows for, via mutexed inter-process communication, the abort of any pre-existing capture when beginning a new one
        /// This works only partially across process boundaries and increments startup time upon contention
        /// Applications should configure this flag accordingly
        /// </summary>
        public static bool DisableCrossProcessCooperation { get; set; }

        /// <summary>
        /// Runs under a MutexExecution given the type's full name and the ten-second timeout. It
        /// writes the abort request, then polls every 100 ms until the busy file disappears or ten
        /// seconds pass. The finally block removes the request and writes the busy file for this
        /// process whether or not the other side let go, so after the timeout the camera is claimed
        /// anyway.
        /// </summary>
        void SignalTerminateCrossProcess()
        {
            var Timeout = TimeSpan.FromSeconds(10);

            new MutexExecution(GetType().FullName,() => 
            {
                try
                {
                    File.WriteAllText(m_PathSignalAbortReq, DateTime.Now.ToString());
                    var Timer = new System.Diagnostics.Stopwatch();
                    Timer.Start();
                    while (File.Exists(m_PathSignalBusy) && Timer.Elapsed < Timeout)
                        System.Threading.Thread.Sleep(100);
                }
                finally
                {
                    File.Delete(m_PathSignalAbortReq);
                    File.WriteAllText(m_PathSignalBusy, DateTime.Now.ToString());
                }
            },Timeout);
        }

        /// <summary>
        /// Releases the claim written by SignalTerminateCrossProcess; Dispose calls this on every
        /// invocation.
        /// </summary>
        void SignalAvailableCrossProcess()
        {
            if (File.Exists(m_PathSignalBusy))
                File.Delete(m_PathSignalBusy);
        }

        /// <summary>
        /// Image Processing properties: Binning resolution
        /// </summary>
        public Size Binning { get; set; }

        /// <summary>
        /// Capture Attribute: Jitter Fix
        /// </summary>
        public bool JitterFix { get; set; }

        /// <summary>
        /// Capture Attribute: Binning In Hardware
        /// </summary>
        public bool BinningInHardware { get; set; }

        /// <summary>
        /// Capture Attribute: FastReadout 
        /// </summary>
        public bool FastReadout { get; set; }

        /// <summary>
        /// Capture Attribute: RollingShutter
        /// </summary>
        public bool RollingShutter { get; set; }

        /// <summary>
        /// Capture Attribute: Bulk Capture
        /// </summary>
        public bool BulkCapture { get; set; }

        /// <summary>
        /// Capture Attribute: Retain discrete raw frame capture files
        /// </summary>
        public bool RetainOriginalImages { get; set; }

        /// <summary>
        /// Translates the device capture return code; failures are raised as exceptions
        /// </summary>
        protected virtual void AssertCaptureReturnCode(int Code)
        {
            // Both 0 and 1 count as success. Each code from -1 to -8 has its own message, and any
            // other value is reported with the raw code.
            switch (Code)
            {
                case 0: return;
                case 1: return;
                case -1: throw new InvalidOperationException("Capture mode setup failure");
                case -2: throw new InvalidOperationException("Capture exposure setup failure");
                case -3: throw new InvalidOperationException("Capture memory allocation failure");
                case -4: throw new InvalidOperationException("Capture failure");
                case -5: throw new InvalidOperationException("Capture initialization rejected");
                case -6: throw new InvalidOperationException("Capture open rejected");
                case -7: throw new InvalidOperationException("Capture abort request rejected");
                case -8: throw new InvalidOperationException("Capture memory deallocation rejected");
                default: throw new InvalidOperationException(string.Format("Capture unknown error code '{0}'", Code));
            }
        }

        /// <summary>
        /// Captures frames using streaming mode ignoring interval
        /// </summary>
        public void Capture(IExposureStreaming Exposure)
        {
            // Runs before the lock is taken. It may call Initialize, and it fails when Mode isn't
            // Available, so a second capture started while one is streaming is rejected here.
            EnsureReadyForCapture();

            lock (this)
            {
                Task FrameTimeout = null;

                try
                {
                    m_Log.InfoFormat("Capturing {0} frames, with {1}",Exposure.FrameCount,Exposure.ToString());
                    Mode = CaptureMode.Streaming;

                    // Old Frame.* files are deleted so the collector, which starts at Frame.0,
                    // doesn't relay frames left over from an earlier capture.
                    OrcaFlashFrame.FlushAll(CapturePath);
                    GC.Collect();
                    m_FrameCollector = new OrcaFlashFrameCollector(CapturePath,this);
                    // Frame files are deleted after reading only when OnFrame has a subscriber and
                    // RetainOriginalImages is off; otherwise they stay on disk in CapturePath.
                    m_FrameCollector.Execute((Image,FrameIndex)=>RelayCapturedFrame(Image, FrameIndex),OnFrame!=null && !RetainOriginalImages);

                    Validations.IsTrue(Interop.Open() == 0, "Capture device not ready, failed to open handle", true);

                    // Watcher for the cross-process abort file. It polls every 20 ms and calls
                    // Abort when the file appears, and it exits once Abort or the finally block
                    // below moves Mode off Streaming.
                    FrameTimeout = Task.Factory.StartNew(() =>
                    {
                        while (Mode == CaptureMode.Streaming)
                        {
                            System.Threading.Thread.Sleep(20);
                            if (File.Exists(m_PathSignalAbortReq))
                            {
                                Console.WriteLine("Abort requested!");
                                Abort();
                                return;
                            }
                        }
                    });

                    // Service the device command to capture frames
                    int Result = Interop.Capture(Exposure.Duration.TotalSeconds, Exposure.FrameCount + 1);
                    // The device was asked for one more frame than Exposure.FrameCount. The
                    // collector reads Frame.N only after Frame.N+1 appears, so the last file
                    // written is never read, and the extra frame lets the last requested one
                    // through.
                    m_Log.DebugFormat("Capture serviced, returned with '{0}'",Result);

                    // The handle is closed before the return code is checked, so it is closed even
                    // when that code is a failure.
                    Interop.Close();
                    AssertCaptureReturnCode(Result);
                }
                catch (Exception ex)
                {
                    // Every failure, including a rejected return code, leaves as an
                    // InvalidOperationException carrying only the original message; the original
                    // exception is not attached as the inner exception.
                    throw new InvalidOperationException("Capture device operation failure: " + ex.Message);
                }
                finally
                {
                    // Setting Mode back to Available ends the watcher loop. The collector is then
                    // stopped, waiting up to 30 seconds for its task, and the watcher gets ten
                    // seconds to exit. Frame files not yet read when the collector stops are not
                    // relayed.
                    Mode = CaptureMode.Available;
                    m_FrameCollector.Abort();

                    FrameTimeout?.Wait(TimeSpan.FromSeconds(10));

                    m_Properties.AverageSignal = 0;
                    m_Log.Info("Capture complete");
                }
            }
        }

        /// <summary>
        /// Captures frames using streaming mode for a given duration
        /// </summary>
        public void Capture(IExposure Exposure, TimeSpan Lifetime)
        {
            // FrameCount is Lifetime divided by Duration, rounded to the nearest integer, plus
            // one. For example, 10 s at 0.2 s gives 50 + 1 = 51, and 10 s at 0.3 s gives 33.3,
            // rounded to 33, plus one = 34. Convert.ToInt32 rounds halves to even, so 2.5 becomes
            // 2. A zero Duration makes the quotient infinite or NaN, and Convert throws
            // OverflowException.
            var Streaming = new ExposureStreaming()
            {
                Duration = Exposure.Duration,
                Interval = Exposure.Interval,
                FrameCount = Convert.ToInt32(Lifetime.TotalSeconds / Exposure.Duration.TotalSeconds) + 1
            };

            Capture(Streaming);
        }

        /// <summary>
        /// Ensures that initialization is performed and capture parameters are applied to the device
        /// </summary>
        void EnsureReadyForCapture()
        {
            // A device used without an explicit Initialize is initialized on its first capture,
            // which also resets Rotate, Crop and Binning to their initial values.
            if (Mode == CaptureMode.Uninitialized)
            {
                Initialize();
            }
            Validations.IsTrue(Mode == CaptureMode.Available, "Capture device is busy with another operation");

            // The path and settings are pushed to the native layer before every capture, so
            // property changes made between captures take effect on the next one.
            UpdateCapturePath();
            UpdateCaptureSettings();
        }

        /// <summary>
        /// Captures a single frame
        /// </summary>
        public ushort[][] Capture(IExposure Exposure)
        {
            var Streaming = new ExposureStreaming()
            {
                Duration = Exposure.Duration,
                Interval = Exposure.Interval,
                FrameCount = 1
            };

            Capture(Streaming);

            // LastFrame is the collector's most recent read, taken after the collector has
            // stopped. It is null when no frame was read, and also when the last frame read was
            // rejected.
            return m_FrameCollector?.LastFrame;
        }

        /// <summary>
        /// Context-specific capture path 
        /// </summary>
        public string CapturePath { get; set; }

        /// <summary>
        /// Replaces a null CapturePath with the user's temp folder, or C:\Temp if that lookup
        /// throws. It then makes sure the directory exists and hands the path to the native layer
        /// as an ANSI string. The unmanaged copy is freed right after SetCapturePath, even when
        /// that call fails.
        /// </summary>
        private void UpdateCapturePath()
        {
            // Defaults user to an existing path
            if (CapturePath == null)
            {
                try
                {
                    CapturePath = System.IO.Path.GetTempPath();
                }
                catch
                {
                    CapturePath = "C:\\Temp";
                }
            }

            var BufferCapturePath = IntPtr.Zero;
            try
            {
                Valvabex.Generics.Extensions.ExtensionsFiles.TryCreateDirectory(CapturePath,false);
                BufferCapturePath = Marshal.StringToHGlobalAnsi(CapturePath);
                Interop.SetCapturePath(BufferCapturePath);
                m_Log.DebugFormat("Capture path set to '{0}'",CapturePath);
            }
            finally
            {
                if (IntPtr.Zero != BufferCapturePath) Marshal.FreeHGlobal(BufferCapturePath);
            }
        }

        /// <summary>
        /// Sends the five acquisition settings to the native layer in a fixed order, with Binning
        /// sent as its width and height.
        /// </summary>
        private void UpdateCaptureSettings()
        {
            m_Log.DebugFormat("Binning set to {0}x{1}", Binning.Width, Binning.Height);
            Interop.SetCaptureBinning(Binning.Width, Binning.Height);

            m_Log.DebugFormat("Jitter fix is {0}", JitterFix);
            Interop.SetCaptureFrameJitterFix(JitterFix);

            m_Log.DebugFormat("Hardware binning is {0}", BinningInHardware);
            Interop.SetCaptureBinningInHardware(BinningInHardware);

            m_Log.DebugFormat("Fast readout is {0}", FastReadout);
            Interop.SetCaptureReadoutSpeedIsFast(FastReadout);

            m_Log.DebugFormat("Rolling shutter is {0}", RollingShutter);
            Interop.SetCaptureRollingshutter(RollingShutter);
        }

        /// <summary>
        /// Flip and rotation as configured by <see cref="OrcaFlash"/>
        /// </summary>
        public RotateFlipType Rotate { get; set; }

        /// <summary>
        /// Crop area
        /// </summary>
        public Rectangle Crop { get; set; }

        /// <summary>
        /// Maximum frame of capture
        /// </summary>
        public Size Dimensions { get; private set; }

        /// <summary>
        /// Frame captures are fired here on a separate task, so API callers can use the content of the frame (to draw a thumbnail etc)
        /// without blocking the driver; the relayed frame is scaled, rotated, flipped and cropped
        /// </summary>
        public event EventHandler<CaptureFrameArgs> OnFrame;

        public event EventHandler<CaptureStatusArgs> OnStatus;

        /// <summary>
        /// Machine-level TEMP, so every process and user sees the same signal files; where there is
        /// none (Mono has no machine-level variables), the user's temporary folder.
        /// </summary>
        private static string m_PathTemp = System.Environment.GetEnvironmentVariable("TEMP",EnvironmentVariableTarget.Machine) ?? Path.GetTempPath();

        /// <summary>
        /// Before initialization, or if reading the exported parameters throws, callers get an
        /// empty ParameterList instead of an exception; the failure is only logged as a warning.
        /// </summary>
        public IParameters Properties
        {
            get
            {
                try
                {
                    if (Mode == CaptureMode.Uninitialized) return new ParameterList();
                    return m_Properties.Exported;
                }
                catch(Exception ex)
                {
                    m_Log.Warn(ex.Message);
                    return new ParameterList();
                }
            }
        }


        /// <summary>
        /// Created anew for each capture and kept afterwards, so the single-frame Capture can read
        /// its LastFrame.
        /// </summary>
        OrcaFlashFrameCollector m_FrameCollector;

        CaptureMode m_Mode;

        /// <summary>
        /// Shared by the capturing thread, the abort watcher task and Abort.
        /// </summary>
        public CaptureMode Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }

        bool m_Disposed = false;

        /// <summary>
        /// Destructor; dispose protocol
        /// </summary>
        ~OrcaFlash() { Dispose(false); }

        /// <summary>
        /// Implicit dispose method releases all resources before garbage collection
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The busy file is removed on every call, before the disposed check, so both Dispose and
        /// the finalizer release the cross-process claim. Terminate runs on any explicit call, or
        /// on a finalizer call before the instance is disposed. Errors are logged rather than
        /// thrown, and the instance is marked disposed either way.
        /// </summary>
        private void Dispose(bool Explicit)
        {
            try
            {
                SignalAvailableCrossProcess();
                if (m_Disposed && !Explicit) return;
                Terminate();
            }
            catch (Exception ex)
            {
                m_Log.Error("Dispose failure", ex);
            }
            finally
            {
                m_Disposed = true;
            }
        }

        /// <summary>
        /// Abort image capture (start/stop must be called thereafter to resume)
        /// </summary>
        public void Abort()
        {
            // Not locked, so the capture watcher can call this while Capture holds the lock. The
            // native result is only logged, and Mode ends as Available unless it was uninitialized.
            if (Mode == CaptureMode.Uninitialized) return;
            try
            {
                // Moving Mode off Streaming also ends the abort watcher loop in Capture.
                Mode = CaptureMode.Abort;

                int Resultant = Interop.Abort();
                m_Log.DebugFormat("Abort request serviced, returned with '{0}'",Resultant);

                // Any exception from the native call or from stopping the collector is caught
                // below and only logged.
                if(m_FrameCollector!=null)
                    m_FrameCollector.Abort();
                m_Log.Debug("Aborted successfully");
            }
            catch(Exception ex)
            {
                m_Log.Error("Abort failure", ex);
            }
            finally
            {
                m_Properties.AverageSignal = 0;
                Mode = CaptureMode.Available;
            }
        }

        /// <summary>
        /// Continue image capture
        /// </summary>
        public void Continue()
        {
            // Only writes a log entry; neither Mode nor the device is touched.
            try
            {
                m_Log.Debug("Resuming");
            }
            catch(Exception ex)
            {
                m_Log.Error("Resume failure",ex);
            }
        }

        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Raises OnPaused with a null argument; it doesn't call the device or change Mode.
        /// </summary>
        public void Pause()
        {
            try
            {
                m_Log.Debug("Pausing");
                if (OnPaused != null) OnPaused(null);
            }
            catch(Exception ex)
            {
                m_Log.Error("Pause failure",ex);
            }
        }

        public void Pause(int MSec)
        {
            try
            {
                m_Log.Debug("Pausing");
                if (OnPaused != null) OnPaused(null);
            }
            catch (Exception ex)
            {
                m_Log.Error("Pause failure", ex);
            }
        }

        /// <summary>
        /// Code 0 makes the device Available and immediately pushes CapturePath to the native
        /// layer, filling in a default if it is null. Codes -1 to -3 and any other value throw,
        /// which Initialize turns into Mode = Uninitialized.
        /// </summary>
        protected virtual void AssertInitializeReturnCode(int Code)
        {
            switch (Code)
            {
                case 0:
                    Mode = CaptureMode.Available;
                    UpdateCapturePath();
                    return;
                case -1:
                    throw new InvalidOperationException("Capture device turned off or misconfigured");
                case -2:
                    throw new InvalidOperationException("Multiple capture devices detected");
                case -3:
                    throw new InvalidOperationException("Capture device addressing failure");
                default:
                    throw new InvalidOperationException("Capture device reports an unknown error");
            }
        }

        public void Initialize()
        {
            lock (this)
            {
                try
                {
                    m_Log.Info("Initializing");

                    // The native call runs on a worker task while this thread waits in 500 ms
                    // slices. After each slice that ends without completion, OnPaused is raised
                    // with this instance, so subscribers can tell initialization is still running.
                    // An exception from Interop.Initialize is only logged and leaves the code at
                    // -1, which is reported as a device turned off or misconfigured.
                    int taskInitCode = -1;
                    var Task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            taskInitCode = Interop.Initialize();
                        }
                        catch (Exception ex)
                        {
                            m_Log.Error(ex);
                        }
                    });
                    while (!Task.Wait(500)) RelayPaused();

                    AssertInitializeReturnCode(taskInitCode);

                    // Gives the device a moment to sync after opening
                    Thread.Sleep(500);

                    // Parameters are read only after the sync pause; a FrameWidth or FrameHeight
                    // above 4096 is treated as a corrupt read.
                    var Status = m_Properties.Refresh(true);

                    m_Log.InfoFormat("Initialized: {0}", Status.ToString());
                    Validations.IsTrue(Properties["FrameWidth"].AsInt <= 4096,"Capture device reports corrupt parameters",true);
                    Validations.IsTrue(Properties["FrameHeight"].AsInt <= 4096,"Capture device reports corrupt parameters",true);

                    // Geometry is fixed at 2048x2048 whatever the device reported. Rotate, Crop
                    // and Binning are reset here, so values set before initialization are
                    // overwritten, and Crop then covers the whole frame.
                    Dimensions  = new Size(2048,2048);
                    Rotate = RotateFlipType.RotateNoneFlipNone;
                    Crop = new Rectangle(default(Point), Dimensions);
                    // There is no obvious way to derive the current binning dimensions from the hardware
                    Binning = new Size(1, 1);

                    RelayStatus();
                }
                catch (Exception ex)
                {
                    // Any failure, including a rejected return code or a failed parameter check,
                    // leaves the instance uninitialized, so the next capture tries Initialize
                    // again; the exception is then rethrown.
                    Mode = CaptureMode.Uninitialized;
                    m_Log.Error(ex); throw;
                }
                finally
                {
                    m_Log.Debug("Initialization sequence complete");
                }
            }

        }

        /// <summary>
        /// Does nothing when uninitialized. Otherwise it closes the native handle and returns to
        /// Uninitialized, so the next capture re-initializes. Errors are logged, not thrown, and if
        /// Close throws, Mode stays as it was.
        /// </summary>
        public virtual void Terminate()
        {
            lock (this)
            {
                try
                {
                    if (Mode == CaptureMode.Uninitialized) return;
                    m_Log.Info("Terminating");
                    Interop.Close();
                    Mode = CaptureMode.Uninitialized;
                    m_Properties.AverageSignal = 0;
                    m_Log.Debug("Termination sequence complete");
                }
                catch (Exception ex)
                {
                    m_Log.Error(ex);
                }
            }

        }

        private void RelayPaused()
        {
            try
            {
                m_Log.Debug("Relaying paused");
                if (OnPaused != null) OnPaused(this);
            }
            catch (Exception ex)
            {
                m_Log.Error("Relay paused failure", ex);
            }
        }

        private void RelayStatus()
        {
            try
            {
                if (OnStatus != null) OnStatus(this, new CaptureStatusArgs() { Status = Properties });
            }
            catch (Exception ex)
            {
                m_Log.Error("Relay status failure", ex);
            }
        }

        /// <summary>
        /// The most recently started OnFrame handler task; RelayCapturedFrame waits on it before
        /// starting another.
        /// </summary>
        Task m_FrameRelayTask;

        /// <summary>
        /// Called on the collector's task for each non-null frame, so at most one OnFrame handler
        /// task runs at a time. If the previous handler hasn't finished within one second, this
        /// frame is dropped with a warning, and the collector spends that second blocked. With a
        /// handler taking 3 s, the next few frames each wait a second and are dropped until it
        /// finishes.
        /// </summary>
        private void RelayCapturedFrame(UInt16[][] Frame, int Index = 1)
        {
            try
            {
                if (Frame == null) return;

                if(m_FrameRelayTask!=null && !m_FrameRelayTask.Wait(TimeSpan.FromSeconds(1)))
                {
                    m_Log.WarnFormat("Timed out on frame #{0}, ignored",Index);
                    return;
                }

                // AverageSignal and the status event are updated only for frames that get relayed,
                // before the handler task starts.
                m_Properties.AverageSignal = Frame.AverageLum();

                RelayStatus();

                var OnFrameToRelay = new CaptureFrameArgs()
                {
                    RawImage = Frame,
                    FrameIndex = Index
                };

                // Gives the user thread its time to do its thing without blocking the driver execution
                m_FrameRelayTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (OnFrame != null) OnFrame(this, OnFrameToRelay);
                    }
                    catch (Exception ex)
                    {
                        m_Log.Error("Frame handler failure", ex);
                    }
                });
            }
            catch(Exception ex)
            {
                m_Log.Error("Relay frame failure",ex);
            }
        }

    }
}
