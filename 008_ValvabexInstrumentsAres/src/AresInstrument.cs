/*
 * Drives an Ares instrument through a proxy that owns its configuration, properties and module
 * objects (tray, plunger and magnet bars, heater, UV lamp, door, diagnostics), most of them built
 * with the proxy passed as both their public and internal interface. Initialization registers a
 * firmware error map on the communication channel and subscribes event handling to the channel's
 * result queue. It then disarms interlocks, homes the bars and tray with step-loss checks relaxed,
 * re-arms interlocks and restores the thresholds. Asynchronous firmware results are drained from
 * locked queues: motion events are compared with calibration locations to detect lost steps.
 * Interlock events either raise an error or are only logged, depending on configuration and the
 * armed mask kept by AresInstrumentInterlocks.
 */
using log4net;
using Valvabex.Communication;
using Valvabex.Communication.EventArgs;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Cache;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Interfaces;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;
using Valvabex.Products;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valvabex.Instruments.Ares
{
    #region AresInstrumentConfig

    /// <summary>
    /// Both interlock switches are declared as optional booleans; the constructor seeds them with
    /// false, so a configuration that omits them leaves both interlocks enabled.
    /// </summary>
    [Contains(Key = "DoorInterlockDisabled", Type = typeof(bool), Optional = true)]
    [Contains(Key = "TouchSensorInterlockDisabled", Type = typeof(bool), Optional = true)]
    public class AresInstrumentConfig : ParameterList
    {
        /// <summary>
        /// Looks up Key in this list and returns the parameter's boolean value; a missing key
        /// yields false.
        /// </summary>
        private Boolean FetchBooleanByKeyDefaultedTo(String Key, Boolean Default = false)
        {
            if (!this.TryGetValue(Key, out IParameter p))
                return false;

            return p.AsBoolean;
        }

        public AresInstrumentConfig()
            : base()
        {
            this.Add(new Parameter() { Name = "DoorInterlockDisabled", Value = false });
            this.Add(new Parameter() { Name = "TouchSensorInterlockDisabled", Value = false });
        }

        /// <summary>
        /// Read fresh on each access by the interlock event handler, the Diagnostics.Interlock
        /// setter and AresDoor.Open.
        /// </summary>
        public bool IsDoorInterlockDisabled
        {
            get { return FetchBooleanByKeyDefaultedTo("DoorInterlockDisabled", false); }
        }

        public bool IsTouchSensorInterlockDisabled
        {
            get { return FetchBooleanByKeyDefaultedTo("TouchSensorInterlockDisabled", false); }
        }
    }

    #endregion

    #region AresInstrumentEvents

    /// <summary>
    /// Turns asynchronous firmware motion and interlock events from the channel's result queue into
    /// errors; Attach and Detach toggle the subscription, and repeated calls to either are no-ops.
    /// </summary>
    public class AresInstrumentEvents
    {
        ILog m_Logger = Log.Initialize();
        IAresInternal m_InternalProxy = null;
        IAres m_PublicProxy = null;
        Boolean m_IsAttached = false;
        Dictionary<AresAxes, int> m_AxesMaxReferenceErrorMargin = new Dictionary<AresAxes, int>();

        internal AresInstrumentEvents()
        {
            // all instantiations to be done by the proxy class
        }

        /// <summary>
        /// Drains the motion-event queue while holding its lock. Each reported position is compared
        /// with the axis's calibration location, and a difference larger than that axis's
        /// StepLossThreshold counts as lost steps. Example: plunger calibration 1000, event value
        /// 988, threshold 10 gives -12; |-12| &gt; 10, so "Plunger motion is obstructed, -12 steps
        /// lost" is logged and set as the channel's event error.
        /// </summary>
        private void ProcessMotionEvents(ResultBuffer Updated)
        {
            ResultBufferParsedParameters motionEvents = null;
            try
            {
                motionEvents = Updated.GetAndLockQueueByType(ResultBufferParserType.MotionEvents);
                ResultBufferMotionEventsParser motionEvent;

                while ((motionEvent = motionEvents.Dequeue() as ResultBufferMotionEventsParser) != null)
                {
                    // An axis ID matched by no case keeps start 0 and margin 0, so any non-zero
                    // reported value is reported as lost steps.
                    int axisStart = 0;
                    int errorMargin = 0;
                    switch ((AresAxes)motionEvent.AxisID)
                    {
                        case AresAxes.Plunger:
                            axisStart = m_InternalProxy.Properties["PlungerCalibrationLocation"].AsInt;
                            errorMargin = m_PublicProxy.PlungerBar.StepLossThreshold;
                            break;
                        case AresAxes.Magnet:
                            axisStart = m_InternalProxy.Properties["MagnetCalibrationLocation"].AsInt;
                            errorMargin = m_PublicProxy.MagnetBar.StepLossThreshold;
                            break;
                        case AresAxes.Tray:
                            axisStart = m_InternalProxy.Properties["TrayCalibrationLocation"].AsInt;
                            errorMargin = m_PublicProxy.Tray.StepLossThreshold;
                            break;
                    }

                    int locationDirection = (motionEvent.Value - axisStart);
                    // While DoInitialize holds a threshold at Int32.MaxValue, no difference can
                    // exceed it, so homing moves are not flagged.
                    if (Math.Abs(locationDirection) > errorMargin)
                    {
                        String errorMessage = $"{(AresAxes)motionEvent.AxisID} motion is obstructed, {locationDirection} steps lost";

                        m_Logger.Error(errorMessage);

                        // The error is stored on the channel instead of being thrown from this
                        // handler, and the loop goes on with the next queued event.
                        m_InternalProxy.Context.CommunicationChannel.EventErrorOccured = new InvalidOperationException(errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex);
                throw;
            }
            finally
            {
                // Unlocks even when processing threw, so later updates can lock the queue again.
                motionEvents?.Unlock();
            }
        }
        /// <summary>
        /// Drains interlock events under the queue lock. An event is only logged at Info when its
        /// interlock is disabled in configuration or missing from the currently armed mask;
        /// otherwise it is raised through the internal proxy's Throw.
        /// </summary>
        private void ProcessInterlockEvents(ResultBuffer Updated)
        {
            ResultBufferParsedParameters interlockEvents = null;
            try
            {
                interlockEvents = Updated.GetAndLockQueueByType(Valvabex.Communication.Structures.ResultBufferParserType.InterlockEvents);
                ResultBufferInterlockEventsParser interlockEvent;
                while ((interlockEvent = interlockEvents.Dequeue() as ResultBufferInterlockEventsParser) != null)
                {
                    string errorDesc = $"Unknown ({interlockEvent.VolatileMask})";
                    Boolean ignoreCurrentEvent = false;
                    // Matching is on the exact mask value, so a mask holding both door and touch
                    // bits, or any other value, takes the default branch, keeps the "Unknown
                    // (mask)" text and is never ignored.
                    switch (interlockEvent.VolatileMask)
                    {
                        case (int)InterlockType.Touchsensor:
                            {
                                // Armed is the mask recorded by AresInstrumentInterlocks.Set, so
                                // after a disarm with InterlockType.None a touch event is only
                                // logged.
                                ignoreCurrentEvent =
                                                    m_InternalProxy.Config.IsTouchSensorInterlockDisabled ||
                                                    ((m_InternalProxy.Interlocks.Armed & InterlockType.Touchsensor) != InterlockType.Touchsensor);
                                errorDesc = "Touch sensor engaged";
                                break;
                            }
                        case (int)InterlockType.Door:
                            {
                                errorDesc = "Door sensor tripped";
                                ignoreCurrentEvent =
                                                    m_InternalProxy.Config.IsDoorInterlockDisabled ||
                                                    ((m_InternalProxy.Interlocks.Armed & InterlockType.Door) != InterlockType.Door);

                                break;
                            }
                        default:
                            break;
                    }

                    if (!ignoreCurrentEvent)
                        m_InternalProxy.Throw(new InvalidOperationException($"Interlock failure: {errorDesc}"));
                    else
                        m_Logger.Info(errorDesc);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex);
                throw;
            }
            finally
            {
                interlockEvents?.Unlock();
            }
        }
        /// <summary>
        /// Processes events sent asynchroously from the Ares fw
        /// </summary>
        /// <param name="Updated"></param>
        protected virtual void OnResultUpdate(ResultBuffer Updated)
        {
            // Motion events are handled before interlock events; an exception from the motion pass
            // propagates and skips the interlock pass for this update.
            if (Updated == null)
                return;

            ProcessMotionEvents(Updated);

            ProcessInterlockEvents(Updated);
        }

        internal AresInstrumentEvents(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = PublicProxy.NotNull("PublicProxy");
            m_InternalProxy = InternalProxy.NotNull("InternalProxy");
        }

        /// <summary>
        /// The flag keeps OnResultUpdate from being subscribed twice. The context and its channel
        /// are checked first because both are dereferenced to reach the result queue.
        /// </summary>
        internal void Attach()
        {
            if (m_IsAttached)
                return;

            m_InternalProxy.Context.NotNull("InternalProxy.Context");
            m_InternalProxy.Context.CommunicationChannel.NotNull("InternalProxy.Context.CommunicationChannel");
            m_InternalProxy.Context.CommunicationChannel.ResultQueue.OnUpdated += new ChannelResultUpdated(OnResultUpdate);

            m_IsAttached = true;
        }
        internal void Detach()
        {
            if (!m_IsAttached)
                return;

            // A new delegate for the same instance and method compares equal to the one added in
            // Attach, so this removes it.
            m_InternalProxy.Context.CommunicationChannel.ResultQueue.OnUpdated -= new ChannelResultUpdated(OnResultUpdate);

            m_IsAttached = false;
        }
    }

    #endregion

    #region AresInstrumentProxy

    /// <summary>
    /// Shake helpers: one wraps a single axis in a list, the other bundles the definition and axes
    /// into ShakeParameters for the motion controller.
    /// </summary>
    public static class ProxyExtensions
    {
        public static void Shake(this IMotionController motionController, Shake shakeDef, ShakedAxis axis)
        {
            motionController.Shake(shakeDef, new List<ShakedAxis>() { axis });
        }

        public static void Shake(this IMotionController motionController, Shake shakeDef, List<ShakedAxis> axes)
        {
            ShakeParameters shakeParams = new ShakeParameters(shakeDef, axes);
            motionController.Shake(shakeParams);
        }
    }

    /// <summary>
    /// Sends interlock configuration commands to the firmware and remembers the last mask that was
    /// sent without error; that mask is what the interlock event handler consults.
    /// </summary>
    public class AresInstrumentInterlocks
    {
        ILog m_Logger = Log.Initialize();
        IAres m_PublicProxy = null;
        IAresInternal m_InternalProxy = null;
        InterlockType m_Armed;

        internal AresInstrumentInterlocks(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = PublicProxy.NotNull("PublicProxy");
            m_InternalProxy = InternalProxy.NotNull("InternalProxy");
        }

        public InterlockType Armed
        {
            get { return m_Armed; }
        }

        /// <summary>
        /// Builds an InterlockSetDataCommand for instrument 0 with the mask as VolatileMask, sends
        /// its text as sq0 of an operation with go = 1 and waits for completion. Armed changes only
        /// after the send returns without an exception, so a failed send keeps the previous mask.
        /// Errors are logged and passed to the context's Throw, and entry and exit debug messages
        /// are written either way.
        /// </summary>
        public void Set(InterlockType ToSet)
        {
            m_InternalProxy.Validate();
            try
            {
                m_Logger.DebugFormat("Interlocks.Set(): {0}", ToSet);
                m_InternalProxy.Context.Events.Debug(this, $"Interlocks.Set(): {ToSet}");

                InterlockSetDataCommand command = new InterlockSetDataCommand() { InstrumentID = 0, VolatileMask = (int)ToSet };
                Operation operation = new Operation() { sq0 = command.ToString(), go = 1 };

                m_InternalProxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);

                m_Armed = ToSet;
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex);
                m_InternalProxy.Context.Events.Throw(this, ex);
            }
            finally
            {
                m_Logger.DebugFormat("/Interlocks.Set(): {0}", ToSet);
                m_InternalProxy.Context.Events.Debug(this, $"/Interlocks.Set(): {ToSet}");
            }
        }

        /// <summary>
        /// Sends only an underrun limit keyed by the axis number; VolatileMask is not set here, and
        /// Armed is left unchanged.
        /// </summary>
        public void Set(AresAxes ToSet, int UnderrunLimit)
        {
            m_InternalProxy.Validate();
            try
            {
                m_Logger.DebugFormat("Interlocks.Set(): {0} = {1}", ToSet.ToString(), UnderrunLimit);
                m_InternalProxy.Context.Events.Debug(this, $"Interlocks.Set(): {ToSet}");

                InterlockSetDataCommand command = new InterlockSetDataCommand() { InstrumentID = 0 };
                command.UnderrunLimits.Add((int)ToSet, UnderrunLimit);
                Operation operation = new Operation() { sq0 = command.ToString(), go = 1 };

                m_InternalProxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex);
                m_InternalProxy.Context.Events.Throw(this, ex);
            }
            finally
            {
                m_Logger.DebugFormat("/Interlocks.Set(): {0}", ToSet.ToString());
                m_InternalProxy.Context.Events.Debug(this, $"/Interlocks.Set(): {ToSet.ToString()}");
            }
        }
    }


    /// <summary>
    /// Implements both the public IAres and internal IAresInternal views and passes itself as those
    /// views to the modules, which reach the shared IO, properties, config and channel through it.
    /// </summary>
    [ExportedContainer]
    public class AresInstrumentProxy : InstrumentProxy, IAres, IAresInternal
    {
        #region Module members

        private AresProperties m_AresProperties;
        private AresDiagnostics m_AresDiagnostics;
        private AresHeater m_AresHeater;
        private AresUVLamp m_AresUVLamp;
        private AresTray m_AresTray;
        private AresPlungerBar m_AresPlunger;
        private AresMagnetBar m_AresMagnet;
        private AresPlungerAndMagnetBars m_AresPlungerAndMagnet;
        private AresDoor m_AresDoor;

        /// <summary>
        /// This is the minimum required FW revision for full compatibility with the proxy
        /// </summary>
        const double RequiredFwVersion = 4.16;

        /// <summary>
        /// Its Map is added to the channel parameters as "ChannelCustomFWMessageMap" on each
        /// DoInitialize.
        /// </summary>
        FirmwareErrorMessageMap m_firmwareErrorMessageMap = null;


        #endregion

        public IAres Ares { get { return this; } }

        AresInstrumentConfig m_AresConfig = new AresInstrumentConfig();

        /// <summary>
        /// Steps run in this order: load and validate the configuration, merge default properties,
        /// build the modules, then the events and interlocks objects. Any failure is logged and
        /// rethrown.
        /// </summary>
        public AresInstrumentProxy()
            : base()
        {
            try
            {
                m_firmwareErrorMessageMap = new FirmwareErrorMessageMap();

                // initialize configuration
                Configuration.Retrieve(m_AresConfig);
                m_AresConfig.Validate();

                // initialize properties
                m_AresProperties = new AresProperties();
                m_AresProperties.Merge(new AresDefaultProperties());

                // build member classes
                m_AresDiagnostics = new AresDiagnostics(this, this);
                m_AresTray = new AresTray(this, this);
                m_AresPlunger = new AresPlungerBar(this, this);
                m_AresMagnet = new AresMagnetBar(this, this);
                m_AresPlungerAndMagnet = new AresPlungerAndMagnetBars(this, this);
                m_AresHeater = new AresHeater(this);
                m_AresUVLamp = new AresUVLamp(this);
                m_AresDoor = new AresDoor(this, this);

                m_AresEvents = new AresInstrumentEvents(this, this);
                m_AresInterlocks = new AresInstrumentInterlocks(this, this);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Initialization failure", ex);

                throw;
            }
        }

        private AresInstrumentEvents m_AresEvents;
        public AresInstrumentEvents Events
        {
            get { return m_AresEvents; }
        }

        private AresInstrumentInterlocks m_AresInterlocks;
        public AresInstrumentInterlocks Interlocks
        {
            get { return m_AresInterlocks; }
        }

        public AresInstrumentConfig Config
        {
            get { return m_AresConfig; }
        }

        public override InstrumentParameters Properties
        {
            get { return m_AresProperties; }
        }

        #region Public methods

        /// <summary>
        /// Parses the product's "CurrentTable" JSON as rows, picks the row whose first element
        /// equals the axis ID as a string, and treats each later element as [value, value, level
        /// name]. Example: for axisID 3 and row ["3", [10, 20, L]], where L names a
        /// SetCurrent.Level member, level L is assigned 10 and 20 on axis 3. With no matching row,
        /// nothing is assigned.
        /// </summary>
        public void SetCurrentLevelSettings(int axisID)
        {
            var currentTable = Product.DefaultProperties["CurrentTable"].AsString.FromJSON<object[][]>();
            var axis = currentTable.FirstOrDefault(x => (string)x[0] == axisID.ToString());

            if (axis != null)
            {
                for(int i = 1; i < axis.Length; i++)
                {
                    var values = (object[])axis[i];
                    var level = (SetCurrent.Level) Enum.Parse(typeof(SetCurrent.Level), values[2].ToString());
                    
                    Motion.CurrentLevelSettings[axisID].Assign(level, Convert.ToInt32(values[0]), Convert.ToInt32(values[1]));
                }
            }
        }
        
        /// <summary>
        /// Keeps the revision text up to its last dot and parses it with the invariant culture:
        /// "4.16.2" gives 4.16 and passes, while "4.15.9" gives 4.15 and throws. An empty revision
        /// skips the check.
        /// </summary>
        public void VerifyFirmwareCompatibility()
        {
            var queriedRev = NVS.FirmwareInfo["FWrev"].AsString;
            if (String.IsNullOrEmpty(queriedRev))
                return;

            var versionNumber = Convert.ToDouble(queriedRev.Substring(0, queriedRev.LastIndexOf(".")), CultureInfo.InvariantCulture);
            if (versionNumber < RequiredFwVersion)
                throw new InvalidOperationException($"Firmware revision should be {RequiredFwVersion} or higher");

        }

        #endregion

        #region IAres members

        public IAresDiagnostics Diagnostics
        {
            get { return m_AresDiagnostics; }
        }
        public IHeater Heater
        {
            get { return m_AresHeater; }
        }
        public ILamp UVLamp
        {
            get { return m_AresUVLamp; }
        }
        public ITray Tray
        {
            get { return m_AresTray; }
        }
        public IPlungerBar PlungerBar
        {
            get { return m_AresPlunger; }
        }
        public IMagnetBar MagnetBar
        {
            get { return m_AresMagnet; }
        }
        public IPlungerAndMagnetBars PlungerAndMagnetBars
        {
            get { return m_AresPlungerAndMagnet; }
        }
        public IDoor Door
        {
            get { return m_AresDoor; }
        }

        #endregion

        #region Instrument member impl.

        /// <summary>
        /// Full initialization with tray homing; unlike InitializeWithoutHoming, it then switches
        /// the motion channel cache off.
        /// </summary>
        public override void Initialize()
        {
            DoInitialize();

            // Now that we're sure tray movement does not conflict with routines. We can return the 
            // cache to its default state.
            Motion.CachedChannel.Active = false;
        }

        public void InitializeWithoutHoming()
        {
            DoInitialize(true);
        }

        /// <summary>
        /// Validation and event attachment come before any motion, so motion and interlock events
        /// raised during homing are already being processed.
        /// </summary>
        private void DoInitialize(Boolean DisableTrayHoming = false)
        {
            Validate();

            Context.CommunicationChannel.Parameters.AddAsParameter("ChannelCustomFWMessageMap", m_firmwareErrorMessageMap.Map);

            Events.Attach();

            // Disarming sends InterlockType.None, so door or touch events during homing are only
            // logged.
            Diagnostics.Interlock = false;

            // With the threshold at Int32.MaxValue, the bars' homing moves cannot be reported as
            // lost steps; the real thresholds come from properties only afterwards.
            PlungerAndMagnetBars.StepLossThreshold = Int32.MaxValue;
            PlungerAndMagnetBars.Initialize();

            PlungerBar.StepLossThreshold = Properties["DefaultStepLossThresholdPlungerBar"].AsInt;
            MagnetBar.StepLossThreshold = Properties["DefaultStepLossThresholdMagnetBar"].AsInt;
            Tray.StepLossThreshold = Int32.MaxValue;
            if (DisableTrayHoming)
                Tray.InitializeWithoutHoming();
            else
                Tray.Initialize();

            // Re-arming checks the door and the touch sensor first, so an open door or an engaged
            // sensor is reported at the end of initialization.
            Diagnostics.Interlock = true;
            // The tray threshold is restored only after re-arming, so tray motion events from
            // homing are never flagged.
            Tray.StepLossThreshold = Properties["DefaultStepLossThresholdTray"].AsInt;
        }

        protected override void OnUpdate(ref IParameters UpdateParameters)
        {
        }

        #endregion

        #region "IComponentStateHandler" methods impl.

        /// <summary>
        /// Puts the plunger and magnet bars to sleep, then the tray; the interlocks and the event
        /// subscription are left as they are.
        /// </summary>
        public override void Sleep(params object[] Parameters)
        {
            PlungerAndMagnetBars.Sleep();
            Tray.Sleep();
        }

        #endregion

        #region Shutdown

        /// <summary>
        /// Event handling is detached only after the base shutdown has run, so events arriving
        /// during base shutdown are still handled.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();

            Events.Detach();
        }

        #endregion
    }

    #endregion

    #region AresDiagnostics

    /// <summary>
    /// Reads sensor ports and heater data through the internal proxy's IO, arms and disarms
    /// interlocks, and exposes NVS identity and calibration values.
    /// </summary>
    public class AresDiagnostics : IAresDiagnostics
    {
        #region Member fields

        ILog m_Logger = Log.Initialize();

        IAres m_PublicProxy = null;
        IAresInternal m_InternalProxy = null;
        Boolean m_Interlock = false;
        IAresInstrumentStatus m_PersistedStatus = null;

        #endregion

        #region Initialization of member fields

        internal AresDiagnostics(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = PublicProxy.NotNull("PublicProxy");
            m_InternalProxy = InternalProxy.NotNull("InternalProxy");
            m_PersistedStatus = new AresInstrumentStatus(InternalProxy);
        }

        #endregion

        #region IAresDiagnostics implementation

        /// <summary>
        /// Formats the port value as hex, expands it to 16 binary digits and turns each digit into
        /// a bool.
        /// </summary>
        bool[] To16BitArray(Int32 data)
        {
            return Strings.BinaryToBitmask(Strings.HexToBinary(Convert.ToString(data, 16), true, 16)).ToArray();
        }

        public bool[] OptoInterrupter
        {
            get
            {
                Boolean[] retVal = To16BitArray(m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberStepperOptoInterrupter"].AsInt));

                m_Logger.DebugFormat("OptoInterrupter read as '{0}'", retVal.ToBitString());

                return retVal;
            }
        }

        /// <summary>
        /// Any non-zero value on the door port counts as open.
        /// </summary>
        public Boolean IsDoorOpen
        {
            get { return m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberDoorOptoInterrupter"].AsInt) == 0 ? false : true; }
        }

        /// <summary>
        /// The door uses IsDoorOpen; other sensors read the opto-interrupter bit at the port number
        /// stored under the sensor's property key. A true reading means not closed and throws with
        /// the sensor's display name. Each call reads the port again.
        /// </summary>
        public void VerifySensorClosed(Sensors sensor)
        {
            Boolean verificationRetVal;
            if(sensor == Sensors.Door)
                verificationRetVal = IsDoorOpen;
            else
            {
                var paramKeyString = SensorMaps.IDs[sensor];
                var portNumber = m_InternalProxy.Properties[paramKeyString].AsInt;
                verificationRetVal = OptoInterrupter[portNumber];
            }

            if (verificationRetVal)
            {
                var sensorName = SensorMaps.Names[sensor];
                throw new Exception(String.Format(FirmwareErrorMessages.SensorNotClosed, sensorName));
            }
        }


        /// <summary>
        /// Mirror of VerifySensorClosed: a false reading means the sensor is not open and throws.
        /// </summary>
        public void VerifySensorOpen(Sensors sensor)
        {
            Boolean verificationRetVal;
            if (sensor == Sensors.Door)
                verificationRetVal = IsDoorOpen;
            else
            {
                var paramKeyString = SensorMaps.IDs[sensor];
                var portNumber = m_InternalProxy.Properties[paramKeyString].AsInt;
                verificationRetVal = OptoInterrupter[portNumber];
            }

            if (!verificationRetVal)
            {
                var sensorName = SensorMaps.Names[sensor];
                throw new Exception(String.Format(FirmwareErrorMessages.SensorNotOpen, sensorName));
            }
        }

        public bool[] TouchSensor
        {
            get
            {
                Boolean[] retVal = To16BitArray(m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberTouchSensor"].AsInt));

                m_Logger.DebugFormat("TouchSensor read as '{0}'", retVal.ToBitString());

                return retVal;
            }
        }

        /// <summary>
        /// The setter runs under a lock on this object. While the profiler is exclusive, only the
        /// stored flag changes and no hardware is touched. Otherwise arming first checks that the
        /// door is closed and that every touch-sensor bit reads true, skipping each check whose
        /// interlock is disabled. It then builds the mask from the enabled interlocks; disarming
        /// sends InterlockType.None.
        /// </summary>
        public bool Interlock
        {
            get { return m_Interlock; }
            set
            {
                lock (this)
                {
                    if (!m_InternalProxy.Profiler.IsExclusive)
                    {
                        if (value == true)
                        {
                            if (this.m_PublicProxy.Door.IsOpen && !m_InternalProxy.Config.IsDoorInterlockDisabled)
                                m_InternalProxy.Throw(new InvalidOperationException("Door sensor tripped"));

                            if (!this.TouchSensor.AllTrue() && !m_InternalProxy.Config.IsTouchSensorInterlockDisabled)
                                m_InternalProxy.Throw(new InvalidOperationException("Touch sensor engaged"));
                        }

                        InterlockType interlockToSet = InterlockType.None;
                        if (value == true)
                        {
                            if (!m_InternalProxy.Config.IsDoorInterlockDisabled)
                                interlockToSet |= InterlockType.Door;

                            if (!m_InternalProxy.Config.IsTouchSensorInterlockDisabled)
                                interlockToSet |= InterlockType.Touchsensor;
                        }

                        m_InternalProxy.Interlocks.Set(interlockToSet);

                        // The door port gets positive-edge detection (mask 1) and the touch-sensor
                        // port gets negative-edge detection on all 16 bits (65535) only when that
                        // interlock is in the mask; otherwise each is set to 0.
                        m_InternalProxy.IO.SetPortPositiveEdgeEnableMask(
                            m_InternalProxy.Properties["PortNumberDoorOptoInterrupter"].AsInt,
                            (interlockToSet & InterlockType.Door) == InterlockType.Door ? 1 : 0);

                        m_InternalProxy.IO.SetPortNegativeEdgeEnableMask(
                            m_InternalProxy.Properties["PortNumberTouchSensor"].AsInt,
                            (interlockToSet & InterlockType.Touchsensor) == InterlockType.Touchsensor ? 65535 : 0);
                    }

                    m_Interlock = value;
                }
            }
        }

        public double CurrentHumidity
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The raw heater value divided by TempSensorCoefficient is taken as Fahrenheit and
        /// converted to Celsius in floating point. Example: raw 1400 with coefficient 10 gives 140,
        /// and (140 - 32) / 9 * 5 = 60.
        /// </summary>
        public double CurrentTemperature
        {
            get
            {
                return (((Double)m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberHeater"].AsInt) / (Double)m_InternalProxy.Properties["TempSensorCoefficient"].AsInt) - 32) / 9 * 5;
            }
        }

        public String SerialNumber
        {
            get { return m_InternalProxy.NVS.SerialNumber; }
            set { m_InternalProxy.NVS.SerialNumber = value; }
        }

        public String InstrumentName
        {
            get { return m_InternalProxy.NVS.InstrumentName; }
            set { m_InternalProxy.NVS.InstrumentName = value; }
        }

        /// <summary>
        /// Builds a new list on each call; it stays empty when the NVS payload holds no product,
        /// and otherwise carries the tray, plunger and magnet calibration locations.
        /// </summary>
        public Valvabex.Generics.IParameters Calibration
        {
            get
            {
                ParameterList retVal = new ParameterList();

                Product nvsProduct = null;
                if (m_InternalProxy.NVS.Payload.Get(out nvsProduct))
                {
                    retVal.Add(nvsProduct.Properties["TrayCalibrationLocation"]);
                    retVal.Add(nvsProduct.Properties["PlungerCalibrationLocation"]);
                    retVal.Add(nvsProduct.Properties["MagnetCalibrationLocation"]);
                }

                return retVal;
            }
        }

        public void ScheduleServiceDate(int DaysForward = 365)
        {
            throw new NotImplementedException();
        }

        public IAresInstrumentStatus InstrumentStatus
        {
            get
            {
                return m_PersistedStatus;
            }
        }

        #endregion

        #region "IComponentStateHandler" methods impl.

        public void Initialize()
        {

        }

        public void Sleep(params object[] Parameters)
        {

        }

        #endregion

        #region Shutdown

        public void Shutdown()
        {
            
        }

        #endregion

        #region IComponent impl

        public ComponentErrorHandling ErrorHandling { get; set; }

        #endregion
    }

    #endregion

    #region AresDoor
    /// <summary>
    /// Operates the door by moving the tray and by toggling the interlock state held in
    /// Diagnostics.
    /// </summary>
    public class AresDoor : IDoor
    {
        #region Member fields

        IAresInternal m_InternalProxy = null;
        IAres m_PublicProxy = null;

        #endregion

        #region Initialization of member fields

        internal AresDoor(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = PublicProxy.NotNull("PublicProxy");
            m_InternalProxy = InternalProxy.NotNull("InternalProxy");
        }

        #endregion

        #region IDoor implementation


        /// <summary>
        /// Shares both the flag and the hardware arming with Diagnostics.Interlock.
        /// </summary>
        public bool Interlock
        {
            get { return m_PublicProxy.Diagnostics.Interlock; }
            set { m_PublicProxy.Diagnostics.Interlock = value; }
        }

        public bool IsOpen
        {
            get
            {
                return m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberDoorOptoInterrupter"].AsInt) == 0 ? false : true;
            }
        }

        /// <summary>
        /// Runs the internal proxy's Initialize, then arms interlocks; arming raises an error
        /// through Throw if the door still reads open and its interlock is enabled.
        /// </summary>
        public void Close()
        {
            // Avoid see-sawing during initialization sequence
            m_InternalProxy.Initialize();

            Interlock = true;
        }

        /// <summary>
        /// Disarms first so that the door opening is not raised as an interlock failure. It then
        /// moves the tray, at the configured speed and without a position check, to the door-open
        /// location converted from millimetres to steps with the tray's step size. If the door port
        /// still reads closed afterwards and the door interlock is enabled, an error is raised
        /// through Throw.
        /// </summary>
        public void Open()
        {
            // Avoid see-sawing during initialization sequence
            m_InternalProxy.Initialize();

            Interlock = false;

            int speed = m_InternalProxy.Properties["TraySpeedDuringDoorOperation"].AsInt;
            int stepsFromHome = MotionUtils.ConvertToSteps(m_InternalProxy.Properties["TrayDoorOpenLocationMm"].AsDouble, m_PublicProxy.Tray.StepSizeInMm);

            var moveParameters = new MotionSegmentParameters(m_PublicProxy.Tray.AxisID, stepsFromHome);
            moveParameters.AddAsParameter("Speed", speed);
            moveParameters.AddAsParameter("Control", (int)SetPosition.Control.NoPositionCheck);

            m_InternalProxy.Motion.MoveTo(moveParameters);
            if (!IsOpen && !m_InternalProxy.Config.IsDoorInterlockDisabled)
                m_InternalProxy.Throw(new InvalidOperationException("Door failed to open successfully"));
        }

        #endregion
    }

    #endregion
}
