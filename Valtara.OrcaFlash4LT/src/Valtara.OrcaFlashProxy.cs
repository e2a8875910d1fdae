using System;
using System.IO;
using System.Diagnostics;

using System.Drawing;

using System.Threading;
using System.Threading.Tasks;


using log4net;

using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Imaging.Interfaces;
using Valvabex.Generics.Imaging;
using Valvabex.Generics.Windows;
using Valvabex.Generics.Imaging.IPC;

namespace Valtara.OrcaFlash4LT
{
    /// <summary>
    /// Proxy implementation of Valtara OrcaFlash 4.0 LT device
    /// </summary>
    public class OrcaFlashProxy : ICaptureDevice
    {
        /// <summary>
        /// Standard Logger
        /// </summary>
        private ILog m_Log = Log.Initialize();

        /// <summary>
        /// Path for the 'host' executable process
        /// </summary>
        private String m_HostPath;

        /// <summary>
        /// Frame collector thread
        /// </summary>
        private OrcaFlashFrameCollector m_FrameCollector;

        /// <summary>
        /// Out-process master (communicator)
        /// </summary>
        private CaptureOutProcMaster m_FrameOutProcMaster;

        /// <summary>
        /// Task to relay frames
        /// </summary>
        private Task m_FrameRelayTask;

        /// <summary>
        /// Latest frame status reported
        /// </summary>
        private IParameters m_FrameCollectorStatus = new ParameterList();

        /// <summary>
        /// Default constructor, defaulting to install from registry
        /// </summary>
        /// <param name="OrcaFlashHostPath">Path for the 'host' executable process</param>
        public OrcaFlashProxy(String OrcaFlashHostPath = default(String))
        {
            // try to locate host path
            if(String.IsNullOrWhiteSpace(OrcaFlashHostPath))
                OrcaFlashHostPath = this.GetOrcaFlashHostPath();

            // enforce existing path
            Validations.NotNullNorEmpty(OrcaFlashHostPath, "OrcaFlashHostPath");

            // set the host path and default mode
            this.m_HostPath = Path.Combine(OrcaFlashHostPath, "OrcaFlash4.0LTDeviceHost.exe");
            // Offline means the host executable has not yet been checked. The first capture calls
            // Initialize.
            this.Mode = CaptureMode.Offline;

            // use default configurations
            this.ResetToDefault();
        }

        /// <summary>
        /// Resets configurations to defaults
        /// </summary>
        private void ResetToDefault()
        {
            // Capture path, frame count and timing defaults are not copied here; capture path is
            // resolved separately before each capture.
            OrcaFlashRequestDefault defaultConfiguration = new OrcaFlashRequestDefault();

            // configurations
            this.BulkCapture = defaultConfiguration.BulkCapture;
            this.Binning = defaultConfiguration.Binning;
            this.Crop = defaultConfiguration.Crop;
            this.Rotate = defaultConfiguration.Rotate;
        }

        /// <summary>
        /// Retrieve the hosting executable path from {t:Peripherals}\OrcaFlashLT4\HostPath registry key
        /// </summary>
        private String GetOrcaFlashHostPath()
        {
            // This throws if the registry value is absent, because ToString is called on the
            // lookup result.
            return LocalRegistry.GetValueByPath(LocalRegistry.Peripherals, @"OrcaFlashLT4\HostPath").ToString();
        }

        /// <summary>
        /// Ensures correct internal state and configuration is set prior to capture
        /// </summary>
        private void EnsureReadyForCapture()
        {
            // initialize on first call?
            if (this.Mode == CaptureMode.Offline)
                this.Initialize();

            // ensure internal state is offline
            Validations.IsTrue(this.Mode == CaptureMode.Ready, "Capture device is busy with another operation");

            // ensure capture path is set
            this.UpdateCapturePath();
        }

        private void OnOutProceSlaveUpdate(object sender, OutProcArgs e)
        {
            // update the status
            if (e.Status != default(IParameters))
            {
                // Status updates are merged into one list, so keys from earlier updates stay until
                // overwritten. Listeners always receive the whole accumulated list.
                this.m_FrameCollectorStatus.Merge(e.Status);
                this.RelayStatus();
            }

            // DEBUGGING
            m_Log.DebugFormat("OnFrameCollectorUpdate: {0}", e.State);
        }

        /// <summary>
        /// Capture frames per exposure settings
        /// </summary>
        public void Capture(IExposureStreaming Exposure)
        {
            // ensure readyness
            this.EnsureReadyForCapture();

            // synchronize the calling thread
            lock (this)
            {
                // Any failure is rethrown as InvalidOperationException carrying the inner-most
                // message. The finally block always returns the mode to Ready and aborts the
                // collector and the out-process master, even when the wait times out.
                try
                {
                    // prepare the request
                    CaptureDeviceRequest Request = new CaptureDeviceRequest(this, Exposure);

                    // default it
                    OrcaFlashRequestDefault DefaultRequest = new OrcaFlashRequestDefault();
                    // Only an empty crop or empty binning is replaced with the device default;
                    // settings the caller has set are kept.
                    DefaultRequest.Apply(Request);

                    // create the out-process master
                    this.m_FrameOutProcMaster = new CaptureOutProcMaster(Request);
                    // Subscribe before the host is launched, so status reported early in the run
                    // is not missed.
                    this.m_FrameOutProcMaster.OnUpdate += new EventHandler<OutProcArgs>(OnOutProceSlaveUpdate);

                    //  prepare the remote process
                    Execute.ProcessArguments ProcessArgs = new Execute.ProcessArguments()
                    {
                        Path = this.m_HostPath,
                        HiddenWindow = true,
                        Arguments = String.Format("-context {0}", this.m_FrameOutProcMaster.Filename),
                        Timeout = TimeSpan.Zero
                    };

                    // capture begins
                    this.Mode = CaptureMode.Capturing;

                    // spin-up host operation
                    this.m_FrameCollector = new OrcaFlashFrameCollector(this.CapturePath, this); 
                    // The collector starts before the host process is launched, so it is already
                    // listening when the host writes frames into the capture path.
                    this.m_FrameCollector.Execute(this.RelayCapturedFrame, true);
                    
                    // DEBUGGING
                    m_Log.DebugFormat("executing '{0} {1}'", ProcessArgs.Path, ProcessArgs.Arguments);
                    
                    // execute remote process operation
                    Execute.Application(ProcessArgs);

                    // wait for remote process to exit
                    this.m_FrameOutProcMaster.WaitOne(null, TimeSpan.FromSeconds(30));
                }
                catch (Exception Ex)
                {
                    // extract the inner-most exception
                    throw new InvalidOperationException("Capture device operation failure: " + Ex.GetInnerMostException());
                }
                finally
                {
                    // no longer capturing
                    this.Mode = CaptureMode.Ready;

                    // close collector
                    this.m_FrameCollector.Abort();
                    // The master is aborted after each capture, so a later capture always builds a
                    // fresh one with its own context file.
                    this.m_FrameOutProcMaster.Abort();

                    m_Log.Info("Capture complete");
                }
            }
        }

        /// <summary>
        /// Capture until a specified lifetime has been elapsed
        /// </summary>
        public void Capture(IExposure Exposure, TimeSpan Lifetime)
        {
            // build capture configuration
            ExposureStreaming expo = new ExposureStreaming();
            expo.Duration = Exposure.Duration;
            expo.Interval = Exposure.Interval;
            // One frame more than the lifetime holds, rounded: a 10 s lifetime with 2 s exposures
            // gives round(5) + 1 = 6 frames. A zero exposure duration divides by zero here.
            expo.FrameCount = Convert.ToInt32(Math.Round(Lifetime.TotalSeconds / Exposure.Duration.TotalSeconds) + 1);

            this.Capture(expo);
        }

        /// <summary>
        /// Capture a snapshot
        /// </summary>
        public UInt16[][] Capture(IExposure Exposure)
        {
            // build capture configuration
            ExposureStreaming expo = new ExposureStreaming();
            expo.Duration = Exposure.Duration;
            expo.Interval = Exposure.Interval;
            // Two frames are captured because the first is discarded as junk, so the snapshot
            // returned is the collector's last frame.
            expo.FrameCount = 2; // first frame junk

            // capture
            this.Capture(expo);

            // return a frame
            return this.m_FrameCollector == default(OrcaFlashFrameCollector) ? null : this.m_FrameCollector.LastFrame;
        }

        /// <summary>
        /// Current mode of the device
        /// </summary>
        public CaptureMode Mode { get; private set; }

        /// <summary>
        /// Stand-by capture device
        /// </summary>
        public event EventHandler<CaptureFrameArgs> OnFrame;

        /// <summary>
        /// Standby device telemetry
        /// </summary>
        public event EventHandler<CaptureStatusArgs> OnStatus;

        /// <summary>
        /// Terminate this object, freeing all attached resources
        /// </summary>
        public void Terminate()
        {
        }

        /// <summary>
        /// Actual dimensions of the capture device/sensor
        /// </summary>
        public Size Dimensions
        {
            get
            {
                // Fixed sensor size. It matches the full-frame default crop of 2048 by 2048.
                return new System.Drawing.Size(2048, 2048); // for the sake of simplicity, it never changes here
            }
        }

        /// <summary>
        /// Properties of the capture device
        /// </summary>
        public IParameters Properties
        {
            get
            {
                return this.m_FrameCollectorStatus;
            }
        }

        #region ICaptureDeviceConfiguration

        /// <summary>
        /// Binning to be applied for following captures
        /// </summary>
        public Size Binning
        {
            get;
            set;
        }

        /// <summary>
        /// Bulk capture mode, if enabled otherwise transfer each frame seperately
        /// </summary>
        public Boolean BulkCapture
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the path where captured frames are stored
        /// </summary>
        public String CapturePath
        {
            get;
            set;
        }

            /// <summary>
            /// Ensures proper working state for capturing
            /// </summary>
            private void UpdateCapturePath()
            {
                // default to temporary path
                if (this.CapturePath == null)
                {
                    try
                    {
                        // Only a null path is defaulted. A path the caller set is kept, and its
                        // directory is created if possible.
                        this.CapturePath = Path.GetTempPath();
                    }
                    catch
                    {
                        // Note that the WAS often block access to TEMP paths
                        // We fall back to a common Temp location anyway
                        this.CapturePath = "C:\\Temp";
                    }
                }

                // try to ensure it
                ExtensionsFiles.TryCreateDirectory(this.CapturePath, false);

                m_Log.DebugFormat("Capture path set to '{0}'", this.CapturePath);
            }

        /// <summary>
        /// Gets or sets the selected cropping zone
        /// </summary>
        public Rectangle Crop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the rotate and flip operations to be applied upon capture
        /// </summary>
        public RotateFlipType Rotate
        {
            get;
            set;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Standard disoposition
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region IFlowControl

        /// <summary>
        /// Aborts the ongoing capture operations and disconnects from device
        /// </summary>
        public void Abort()
        {
            try
            {
                // Aborting a device that was never initialized does nothing. In every other case
                // the mode ends at Ready, even if aborting the collector or master throws.
                if (this.Mode == CaptureMode.Offline)
                    return;

                // shutdown
                this.Mode = CaptureMode.Aborting;

                // stop capture
                if (this.m_FrameCollector != default(OrcaFlashFrameCollector))
                    this.m_FrameCollector.Abort();

                // free up out-of-process master
                if (this.m_FrameOutProcMaster != default(CaptureOutProcMaster))
                    this.m_FrameOutProcMaster.Abort();

                m_Log.Debug("Aborted successfully");
            }
            catch (Exception Ex)
            {
                m_Log.Error("Abort failure", Ex);
            }
            finally
            {
                this.Mode = CaptureMode.Ready;
            }
        }

        /// <summary>
        /// Continues the capturing operation
        /// </summary>
        public void Continue()
        {
            try
            {
                // paused executions may call this
                m_Log.Debug("Resuming");
                // The exception is caught and logged below, so callers never see it and the call
                // has no effect.
                throw new NotImplementedException();
            }
            catch (Exception Ex)
            {
                m_Log.Error("Resume failure", Ex);
            }
        }

        /// <summary>
        /// Occurs when execution is paused using the explicit flow control calls
        /// </summary>
        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Pauses the capture
        /// </summary>
        public void Pause()
        {
            try
            {
                m_Log.Debug("Pausing");
                if (this.OnPaused != default(FlowControlHandler))
                    this.OnPaused(null);
                // OnPaused is raised before the exception, so listeners are notified even though
                // capture is not paused. The exception is logged, not thrown.
                throw new NotImplementedException();
            }
            catch (Exception Ex)
            {
                m_Log.Error("Pause failure", Ex);
            }
        }

        /// <summary>
        /// Pauses the capture for a specific duration
        /// </summary>
        public void Pause(Int32 MSec)
        {
            try
            {
                m_Log.Debug("Pausing");
                if (this.OnPaused != default(FlowControlHandler))
                    this.OnPaused(null);
                // The duration is not used. As with Pause(), listeners are notified and the
                // exception is only logged.
                throw new NotImplementedException();
            }
            catch (Exception Ex)
            {
                m_Log.Error("Pause failure", Ex);
            }
        }

        #endregion

        #region IInitializable

        /// <summary>
        /// Initializes the device
        /// </summary>
        public void Initialize()
        {
            lock (this)
            {
                try
                {
                    m_Log.Info("Attempting to initialized with host path '" + this.m_HostPath + "'");

                    // ensure that capture service is locatable
                    Validations.IsTrue(File.Exists(this.m_HostPath), "OrcaFlash4.0LTDeviceHost.exe");

                    // enable ready state
                    this.Mode = CaptureMode.Ready;
                }
                catch (Exception Ex)
                {
                    // on failure remain in offline mode
                    this.Mode = CaptureMode.Offline;

                    // Failure
                    m_Log.Error(Ex);
                    // The exception is rethrown after the mode is reset to Offline, so the next
                    // capture attempts initialization again.
                    throw;
                }
                finally
                {
                    // Successful completion
                    m_Log.Debug("Initialization sequence complete");
                }
            }
        }

        #endregion

        /// <summary>
        /// Relay the current status of capture device/pipe
        /// </summary>
        private void RelayStatus()
        {
            try
            {
                // Exceptions thrown by status listeners are logged and swallowed so they cannot
                // break the frame relay.
                if (this.OnStatus != default(EventHandler<CaptureStatusArgs>))
                    this.OnStatus(this, new CaptureStatusArgs() { Status = this.Properties });
            }
            catch (Exception Ex)
            {
                m_Log.Error("Relay status failure", Ex);
            }
        }

        /// <summary>
        /// Relays the frame captured in a non-blocking manner, using
        /// a looped-thread as to prevent creation of more than a single
        /// frame relay thread awaiting execution
        /// </summary>
        private void RelayCapturedFrame(UInt16[][] Frame, Int32 Index = 1)
        {
            try
            {
                // skip frame relay null frames
                if (Frame == default(UInt16[][]))
                    return;

                // relay frame (asynchronous calls aren't supported)
                if (this.m_FrameRelayTask != default(Task) && !this.m_FrameRelayTask.Wait(TimeSpan.FromSeconds(1)))
                {
                    m_Log.WarnFormat("Timed out on frame #{0}, ignored", Index);
                    return;
                }

                // send average lum to status
                this.m_FrameCollectorStatus.AddAsParameter("AverageSignal", BitmapExtensions.AverageLum(Frame));

                // relay the status
                this.RelayStatus();

                // relay the frame to subscribers
                if (this.OnFrame != default(EventHandler<CaptureFrameArgs>))
                {
                    // local copy
                    CaptureFrameArgs OnFrameToRelay = new CaptureFrameArgs()
                    {
                        RawImage = Frame,
                        FrameIndex = Index
                    };

                    // relay using the task thread
                    this.m_FrameRelayTask = Task.Factory.StartNew(() =>
                    {
                        // The handler is checked again inside the task, because listeners may
                        // unsubscribe between scheduling and running.
                        try
                        {
                            if (this.OnFrame != default(EventHandler<CaptureFrameArgs>))
                                this.OnFrame(this, OnFrameToRelay);
                        }
                        catch (Exception Ex)
                        {
                            m_Log.Error("Frame handler failure", Ex);
                        }
                    });
                }
            }
            catch (Exception Ex)
            {
                m_Log.Error("Relay frame failure", Ex);
            }
        }
    }
}
