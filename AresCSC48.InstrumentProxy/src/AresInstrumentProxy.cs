/*
 * Combines the instrument's components behind one proxy that implements both IAres and
 * IAresInternal, so every component receives this object as its public and internal view. The
 * constructor loads the configuration, merges default properties and builds the components and the
 * event and interlock helpers, without sending commands. Initialize and InitializeWithoutHoming
 * both go through DoInitialize, which sets up lamps and vision, attaches the event handler, and
 * then homes the plunger and magnet bars and the tray with step-loss checks relaxed before
 * restoring the configured thresholds. Session values are kept in Product.RuntimeProperties, and
 * Shutdown detaches the event handler after the base shutdown.
 */
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Instruments.Parameters;
using System;
using System.IO.Ports;
using System.Linq;
using log4net;
using Valvabex.Generics.Cache;

namespace Valvabex.Instruments.Ares
{
    [ExportedContainer]
    public class AresInstrumentProxy : InstrumentProxy, IAres, IAresInternal
    {
        /// <summary>
        /// The proxy configuration object for the instrument
        /// </summary>
        private AresInstrumentConfig m_AresConfig = new AresInstrumentConfig();

        /// <summary>
        /// The properties for this instrument
        /// </summary>
        private AresProperties m_AresProperties = null;

        //For Ares instrument initalization
        private AresDiagnostics m_AresDiagnostics = null;

        private AresHeater m_AresHeater = null;
        private AresUVLamp m_AresUVLamp = null;
        private AresTray m_AresTray = null;
        private AresPlungerBar m_AresPlunger = null;
        private AresMagnetBar m_AresMagnet = null;
        private AresPlungerAndMagnetBars m_AresPlungerAndMagnet = null;
        private AresDoor m_AresDoor = null;
        private AresVisionLight m_AresVisionLight = null;
        private AresIndicatorLED m_AresIndicatorLed = null;
        private AresPowerLED m_AresPowerLed = null;
        private AresMachineVision m_AresMachineVisionCmd = null;

        private FirmwareErrorMessageMap m_firmwareErrorMessageMap;
        private AresInstrumentEvents m_AresEvents = null;

        private AresInstrumentInterlocks m_AresInterlocks = null;

        public AresInstrumentProxy() : base(null)
        {
            try
            {
                // Creation of the mapping between firmware errors and messages.
                m_firmwareErrorMessageMap = new FirmwareErrorMessageMap();

                
                // Retrieve fills the config object, then Validate runs before any component is
                // built, so a configuration failure stops construction through the catch below.
                Valvabex.Generics.Configuration.Retrieve(m_AresConfig);
                m_AresConfig.Validate();

                //Load the base properties
                m_AresProperties = new AresProperties();
                // Default properties are merged into the fresh property set, which is where
                // DoInitialize later reads its step-loss thresholds and AresInstrumentEvents reads
                // its calibration locations.
                m_AresProperties.Merge(new AresDefaultProperties());

                //For Ares instrument initalization
                m_AresDiagnostics = new AresDiagnostics(this, this);
                // Components that take (this, this) receive this proxy both as IAres and as
                // IAresInternal.
                m_AresTray = new AresTray(this, this);
                m_AresPlunger = new AresPlungerBar(this, this);
                m_AresMagnet = new AresMagnetBar(this, this);
                m_AresPlungerAndMagnet = new AresPlungerAndMagnetBars(this, this);
                m_AresHeater = new AresHeater(this);
                m_AresUVLamp = new AresUVLamp(this);
                m_AresDoor = new AresDoor(this, this);
                m_AresVisionLight = new AresVisionLight(this);
                m_AresIndicatorLed = new AresIndicatorLED(this);
                m_AresPowerLed = new AresPowerLED(this);
                m_AresMachineVisionCmd = new AresMachineVision(this, this);
                OptoInterrupters = new Components.AresOptoInterrupters(this);

                // The event helper is only created here; it is attached in DoInitialize, once the
                // context and communication channel have been validated.
                m_AresEvents = new AresInstrumentEvents(this, this);

                m_AresInterlocks = new AresInstrumentInterlocks(this, this);
            }
            catch (Exception Ex)
            {
                // Failures are logged and rethrown, so no half-built proxy is returned.
                this.Logger.Error("Initialization failure", Ex);
                throw;
            }
        }

        /// <summary>
        /// Returns this same object viewed as IAres.
        /// </summary>
        public IAres Ares => this;

        public AresInstrumentEvents Events { get { return m_AresEvents; } }

        public AresInstrumentInterlocks Interlocks
        {
            get { return m_AresInterlocks; }
        }
        public AresInstrumentConfig Config { get { return m_AresConfig; } }

        /// <summary>
        /// Gets the parameters for this instrument
        /// </summary> 
        public override InstrumentParameters Properties
        {
            get { return m_AresProperties; }
        }

        public void SetCurrentLevelSettings(int axisID)
        {
            // CurrentTable is parsed as JSON rows, and the first row whose element 0 equals the
            // axis ID as a string is selected; if no row matches, the method changes nothing.
            var modesDef = Serialization.FromJSON<object[][]>(Product.DefaultProperties["CurrentTable"].AsString)
                .FirstOrDefault(axis => (string)axis[0] == axisID.ToString());

            if (modesDef != null)
            {
                // Starts at 1 because element 0 of the row holds the axis ID.
                for (var i = 1; i < modesDef.Length; i++)
                {
                    var currentLevelDef = (System.Collections.IList)modesDef[i];
                    // Element 2 of each entry must name a SetCurrent.Level member, otherwise
                    // Enum.Parse throws; elements 0 and 1 are converted to integers and passed to
                    // Assign with that level.
                    var level = (SetCurrent.Level)Enum.Parse(typeof(SetCurrent.Level), currentLevelDef[2].ToString());

                    Motion.CurrentLevelSettings[axisID].Assign(
                        level,
                        Convert.ToInt32(currentLevelDef[0]),
                        Convert.ToInt32(currentLevelDef[1]));
                }
            }
        }

        public IAresDiagnostics Diagnostics { get { return m_AresDiagnostics; } }
        public IHeater Heater { get { return m_AresHeater; } }
        public ILamp UVLamp { get { return m_AresUVLamp; } }
        public ILamp VisionLight { get { return m_AresVisionLight; } }
        public ILamp PowerLED { get { return m_AresPowerLed; } }

        public ITray Tray { get { return m_AresTray; } }
        public IPlungerBar PlungerBar { get { return m_AresPlunger; } }
        public IMagnetBar MagnetBar { get { return m_AresMagnet; } }
        public IPlungerAndMagnetBars PlungerAndMagnetBars { get { return m_AresPlungerAndMagnet; } }
        public IDoor Door { get { return m_AresDoor; } }
        public IMachineVisionCommand Vision
        {
            get { return m_AresMachineVisionCmd; }
        }

        public void IndicatorLED_Control(int number)
        {
            // Numbers outside 0 to 6 match no case and leave the LED unchanged.
            switch (number)
            {
                case 0: //off
                    m_AresIndicatorLed.TurnOff();
                    break;
                case 1: //red-blinker
                    m_AresIndicatorLed.BlinkLED_Red();
                    break;
                case 2: // red
                    m_AresIndicatorLed.TurnOnLED_Red();
                    break;
                case 3: // Green-blinker
                    m_AresIndicatorLed.BlinkLED_Green();
                    break;
                case 4: // Green
                    m_AresIndicatorLed.TurnOnLED_Green();
                    break;
                case 5: // Yellow-blinker
                    m_AresIndicatorLed.BlinkLED_Yellow();
                    break;
                case 6: // Yellow
                    m_AresIndicatorLed.TurnOnLED_Yellow();
                    break;
            }
        }
            
        /// <summary>
        /// Initializes this instance. Ares specific
        /// </summary>
        public void InitializeWithoutHoming()
        {
            // Same sequence as Initialize, except the tray is initialized without homing and the
            // cached channel is left as it is.
            DoInitialize(true);
        }

        /// <summary>
        /// Custom initialize.
        /// </summary>
        public override void Initialize()
        {
            DoInitialize();
            // Runs only after the full initialization has succeeded, since an exception from
            // DoInitialize skips it.
            Motion.CachedChannel.Active = false;
        }

        /// <summary>
        /// The order matters: the channel is validated before it is used, events are attached
        /// before any axis moves, and the bars are initialized before the tray.
        /// </summary>
        private void DoInitialize(bool DisableTrayHoming = false)
        {
            // Axes will be homed following AxisIDs in order
            Motion.AxisIDs = new int[] { (int)AresAxes.MagnetBar, (int)AresAxes.PlungerBar, (int)AresAxes.Tray };
            // Set interlocks
            AresInstrumentProxyGlobal.Gpp1BitControl |= 1 << 2; // Touch sensor bit
            // The default value 0x0C already has bits 2 and 3 set (4 + 8 = 12), so these ORs only
            // make a difference if the value was cleared somewhere else.
            AresInstrumentProxyGlobal.Gpp1BitControl |= 1 << 3; // Door sensor bit

            PowerLED.TurnOn();
            this.Ares.UVLamp.TurnOff();

            //Machine Vision OFF
            m_AresMachineVisionCmd.MachineVisionOnOffCtrl(false);


            // Must precede the first use of Context.CommunicationChannel below and the
            // Events.Attach call, both of which dereference it.
            this.Validate();
            if (AresInstrumentProxyGlobal.EncoderEnableFlag)
            {
                // Clears the IsDrift session value before homing, but only while the encoder flag
                // is on.
                SetSessionParameter("IsDrift", false);
            }

            // Set the custom firmware error messages dictionary as a valid initialization parameter of the communication channel
            this.Context.CommunicationChannel.Parameters.AddAsParameter("ChannelCustomFWMessageMap", m_firmwareErrorMessageMap.Map);

            // Attached before homing so that encoder and interlock events raised during
            // initialization are handled.
            Events.Attach();
            // Kept off while the axes home and switched back on only after the tray has been
            // initialized.
            Diagnostics.Interlock = false;

            // Magnet
            Ares.Motion.CustomCurrent = 613;    // small current

            // Set temporarily the step loss threhsold to its max possible value so that it does not impact the initialization
            PlungerAndMagnetBars.StepLossThreshold = int.MaxValue;
            // Bar homing runs while their threshold is int.MaxValue, so a step-loss comparison
            // against it can never trigger.
            PlungerAndMagnetBars.Initialize();


            // Plunger
            PlungerBar.StepLossThreshold = Properties["DefaultStepLossThresholdPlungerBar"].AsInt;
            // Both bar thresholds come from the merged properties and take effect only after the
            // bars have been initialized.
            MagnetBar.StepLossThreshold = Properties["DefaultStepLossThresholdMagnetBar"].AsInt;


            // Tray
            Tray.StepLossThreshold = int.MaxValue;
            // Disable tray homing for debugging or demo purpose
            if (DisableTrayHoming)
                Tray.InitializeWithoutHoming();
            else
                Tray.Initialize();

            // Operate at full current for the rest 
            Ares.Motion.CustomCurrent = -1;
            // If any earlier step throws, Interlock stays false and the custom current stays at
            // 613, since nothing here restores them.
            Diagnostics.Interlock = true;
            // The tray threshold is restored only after tray initialization, with or without
            // homing, has finished.
            Tray.StepLossThreshold = Properties["DefaultStepLossThresholdTray"].AsInt;

            if (AresInstrumentProxyGlobal.EncoderEnableFlag)
            {
                // Encoder parameters are set after homing and only when the encoder flag is on;
                // all three axes get stall level Low and drift level Fatal.
                Motion.SetEncoderParameter(PlungerBar.AxisID, 10, StallReactionLevel.Low, DriftReactionLevel.Fatal, 1);
                Motion.SetEncoderParameter(MagnetBar.AxisID, 20, StallReactionLevel.Low, DriftReactionLevel.Fatal, 1);
                Motion.SetEncoderParameter(Tray.AxisID, 30, StallReactionLevel.Low, DriftReactionLevel.Fatal, 0);
            }
        }

        /// <summary>
        /// Overriden virtual that is invoked prior to any script execution start
        /// </summary>
        /// <param name="UpdateParameters"></param>
        protected override void OnUpdate(ref Generics.IParameters UpdateParameters)
        {
        }

        /// <summary>
        /// Sleeps this instance.
        /// </summary>
        public override void Sleep(params object[] Parameters)
        {
            // The bars are put to sleep before the tray; the Parameters argument is not used.
            PlungerAndMagnetBars.Sleep();
            Tray.Sleep();
        }

        /// <summary>
        /// Shutdowns this instance.
        /// </summary>
        public override void Shutdown()
        {
            // Base shutdown runs first and the event handler is detached afterwards; Detach does
            // nothing if events were never attached.
            base.Shutdown();
            Events.Detach();         
        }

        /// <summary>
        /// Sets the session parameter.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="val">The value.</param>
        internal void SetSessionParameter(string key, object val)
        {
            var param = new Generics.Parameter
            {
                Name = key,
                Value = val
            };
            // AddOrReplace means a second call with the same key overwrites the earlier value.
            Product.RuntimeProperties.AddOrReplace(param);
        }

        /// <summary>
        /// Gets the session parameter.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        internal object GetSessionParameter(string key)
        {
            object value = null;

            if (Product.RuntimeProperties.TryGetValue(key, out IParameter param))
            {
                // The result is null when the key is absent or when the stored parameter is not an
                // IValue.
                value = (param as IValue)?.Value;
            }

            return value;
        }

        /// <summary>
        /// Assigned once in the constructor; the protected setter leaves derived classes able to
        /// replace it.
        /// </summary>
        public IAresOptoInterrupters OptoInterrupters { get; protected set; }

    }
}
