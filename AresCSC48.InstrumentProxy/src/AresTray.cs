/*
 * Drives the instrument's tray axis: it moves the tray to numbered wells or to millimetre
 * positions, homes it, and keeps its underrun interlock and calibration in step with the product
 * properties. Each move converts millimetres to motor steps, divides the requested speed by the
 * HorizontalMotionSpeedGain property, and sends the command through the internal proxy's Motion
 * component. When the encoder flag is off, moves first check that the magnet bar is home, and also
 * the plunger bar once the tray is past a given well. Homing clears the underrun interlock, runs a
 * sequential multi-segment move chosen by the tray's opto interrupter state, then restores the
 * interlock from the calibration location. Almost every value, including well locations, speeds,
 * gain and sensor bit, is read from the proxy's Properties on each call, so a change there takes
 * effect on the next move.
 */
using System;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// AresTrayClass
    /// </summary>
    public class AresTray : AxisMotion, ITray
    {
        /// <summary>
        /// Reading this throws NotSupportedException. The string-position MoveTo inherited from
        /// AxisMotion validates PositionMap, so it cannot be used on this axis.
        /// </summary>
        public override Valvabex.Generics.Business.DataAcquisition.PositionMap PositionMap { get { throw new NotSupportedException(); } }

        public uint UtilizationCount { get { throw new NotSupportedException(); } }

        /// <summary>
        /// The internal proxy supplies motion, properties, interlocks, profiler and product data.
        /// The public proxy supplies the sibling magnet and plunger bars, the diagnostics opto bits
        /// and the door state.
        /// </summary>
        private IAresInternal m_InternalProxy;
        private IAres m_PublicProxy;

        internal AresTray(IAres PublicProxy, IAresInternal InternalProxy) : base(PublicProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
            m_PublicProxy = Validations.NotNull(PublicProxy, "PublicProxy");
        }

        /// <summary>
        /// Throws through Validations when a tray move would collide with an extended bar. The
        /// whole check is skipped when the active protocol has the BypassMotionInterlocks attribute
        /// set. With no protocol loaded, the check always runs.
        /// </summary>
        private void AssertMotionInterlock()
        {
            if (m_InternalProxy.Protocol != null)
            {
                if ((m_InternalProxy.Protocol.Attributes & Valvabex.Protocols.ProtocolAttributes.BypassMotionInterlocks) == Valvabex.Protocols.ProtocolAttributes.BypassMotionInterlocks)
                    return;
            }

            Validations.IsTrue(m_PublicProxy.MagnetBar.IsHome, "Magnet bar extended, Tray motion prohibited", true);
            // Index 7 is the eighth entry of TrayWellLocations, the location of well 8. If the
            // current position is at or beyond it, the plunger bar must also be home. For example,
            // with well 8 at 18000 steps, a tray at 18500 requires both bars home, while a tray at
            // 12000 requires only the magnet bar.
            if (Info["CurrentPosition"].AsInt >= m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[7])
            {
                Validations.IsTrue(m_PublicProxy.PlungerBar.IsHome, "Plunger bar extended, Tray motion prohibited", true);
            }
        }

        /// <summary>
        /// Moves the tray to well number specified
        /// </summary>
        /// <param Name="Number">The well number</param>
        public void MoveToWell(uint Number)
        {
            // DefaultTraySpeed is used as MaxSpeed. It is therefore divided by the gain like any
            // caller-supplied speed.
            MoveToWell(Number, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
        }

        /// <summary>
        /// Moves the tray to well number specified
        /// </summary>
        /// <param Name="Number">The well number</param>
        /// <param Name="MaxSpeed">The maximum speed to travel to the location</param>
        public void MoveToWell(uint Number, double MaxSpeed)
        {
            // The interlock is asserted before the well number is checked, so an invalid number
            // with an extended bar fails on the interlock first.
            AssertMotionInterlock();

            // Wells are numbered 1 to 9 and index TrayWellLocations at Number - 1, so well 3 reads
            // entry 2. Numbers 0 or 10 and above throw, unless the profiler holds exclusive
            // control, in which case the call returns without moving.
            if ((Number > 0) && (Number <= 9))
            { 
                // The speed sent is the integer part of MaxSpeed divided by the gain. For example,
                // 100 with a gain of 2.5 becomes 40, and 99 with a gain of 2.0 becomes 49.
                if(!AresInstrumentProxyGlobal.EncoderEnableFlag)
                    m_InternalProxy.Motion.MoveTo(AxisID, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[(int)Number - 1], (int)(MaxSpeed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
                else
                {
                    // Working and holding current bracket the move, and the finally block restores
                    // holding current even if MoveTo throws.
                    SetWorkingCurrent();
                    var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");

                    try
                    {
                        m_InternalProxy.Motion.MoveTo(AxisID, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[(int)Number - 1], (int)(MaxSpeed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
                    }
                    finally
                    {
                        SetHoldingCurrent();
                    }
                }
            }
            else
            {
                // Skip validation while profiling
                if (!m_InternalProxy.Profiler.IsExclusive)
                    throw new InvalidOperationException("Not a valid well number");
            }

        }

        /// <summary>
        /// Gets the tray axis id
        /// </summary>
        public override int AxisID
        {
            get 
            {
                return (int)(AresAxes.Tray);
            }
        }

        public override int Acceleration
        {
            get
            {
                return m_InternalProxy.Motion.GetAxisInfo(AxisID)["Acceleration"].AsInt;
            }
            set
            {
                m_InternalProxy.Motion.SetAcceleration(AxisID, value);
            }

        }

        public override int CalibrationOffset
        {
            get
            {
                // The reference position reported by the motion controller for this axis is used
                // as the calibration offset.
                return m_InternalProxy.Motion.GetAxisInfo(AxisID)["ReferencePosition"].AsInt;
            }
            set
            {
                // The new reference point is also written to the TrayCalibrationLocation property,
                // which InitializeUnderrun and the homing segments read. The signatures are then
                // regenerated after the property change so that they match the modified
                // properties.
                m_InternalProxy.Motion.SetReferencePoint(AxisID, value);
                // save the calibrated position to the properties too!
                m_InternalProxy.Product.Properties.Modify("TrayCalibrationLocation", value);
                //modify signature value same as properties
                AresProperties.GenerateSignatures(this.m_InternalProxy.Product.Properties, this.m_InternalProxy.Product.Signatures);
            }
        }



        /// <summary>
        /// Gets the information from the axis
        /// </summary>
        public override AxisParameters Info
        {
            get 
            {
                return m_InternalProxy.Motion.GetAxisInfo(AxisID);
            }
        }

        public override double StepSizeInMm
        {
            get
            {
                return m_InternalProxy.Properties["StepSizeHorizontalInMm"].AsDouble;
            }
        }

        public override int DefaultSpeed
        {
            get
            {
                return m_InternalProxy.Properties["DefaultTraySpeed"].AsInt;
            }
        }

        /// <summary>
        /// The tray reads its opto bit from Diagnostics.OptoInterrupter rather than the base
        /// class's AxesOI. It reports home when that bit is false, the inverse of
        /// IsTrayOptoInterrupterOpen.
        /// </summary>
        public override bool IsHome
        {
            get
            {
                int bitPosition = m_InternalProxy.Properties["TrayStepperOptoInterrupterBit"].AsInt;

                return !m_PublicProxy.Diagnostics.OptoInterrupter[bitPosition];
            }
        }

        public override void MoveTo(double Location, double MaxSpeed)
        {
            int locationInSteps;

            if (!AresInstrumentProxyGlobal.EncoderEnableFlag)
            {
                AssertMotionInterlock();
                // The location is given in millimetres and converted with StepSizeHorizontalInMm
                // before the move is sent as an absolute step target.
                locationInSteps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
                m_InternalProxy.Motion.MoveTo(AxisID, locationInSteps, (int)(MaxSpeed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
            }
            else 
            {
                SetWorkingCurrent();
                var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");

                locationInSteps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
               
                try
                {
                    m_proxy.Motion.MoveTo(AxisID, locationInSteps, (int)(MaxSpeed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
                }
                finally
                {
                    SetHoldingCurrent();
                }
            }
        }

        public override void MoveTo(double Location)
        {
            // The default tray speed is passed as MaxSpeed, so it is also scaled down by the gain.
            MoveTo(Location, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
        }

        public override void MoveBy(double Delta, double MaxSpeed)
        {
            if (!AresInstrumentProxyGlobal.EncoderEnableFlag)
            {
                AssertMotionInterlock();
                int locationInSteps = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
                m_InternalProxy.Motion.MoveBy(AxisID, locationInSteps, (int)(MaxSpeed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
            }
            else
            {
                SetWorkingCurrent();
                var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");
                int locationInSteps = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);

                try
                {
                    m_InternalProxy.Motion.MoveBy(AxisID, locationInSteps, (int)(MaxSpeed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
                }
                finally
                {
                    SetHoldingCurrent();
                }
            }
        }

        public override void MoveBy(double Delta)
        {
            MoveBy(Delta, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
        }

        /// <summary>
        /// Uses DefaultTraySpeed, which the overload below divides by the gain.
        /// </summary>
        private MotionSegmentParameters CreateInitializeMotionSegment(int locationInSteps, int currentPositionInSteps)
        {
            int defaultTraySpeed = m_InternalProxy.Properties["DefaultTraySpeed"].AsInt; 
            return CreateInitializeMotionSegment(locationInSteps, currentPositionInSteps, defaultTraySpeed);
        }

        /// <summary>
        /// Builds one homing segment for MoveMulti. It moves to locationInSteps at speed divided by
        /// the gain, with the default tray acceleration and TrayCalibrationLocation as reference.
        /// It tells the controller to assume the axis starts at currentPositionInSteps, and adds
        /// the sync divider, the control flag and the reference error margin, the margin cast to a
        /// byte.
        /// </summary>
        private MotionSegmentParameters CreateInitializeMotionSegment(int locationInSteps, int currentPositionInSteps, int speed)
        {
            int calibrationLoc = m_InternalProxy.Properties["TrayCalibrationLocation"].AsInt;
            int trayAcceleration = m_InternalProxy.Properties["DefaultTrayAcceleration"].AsInt;
            MotionSegmentParameters initializeMotionSegment = new MotionSegmentParameters(AxisID,
                                                                                            locationInSteps,
                                                                                            (uint)(speed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble),
                                                                                            (uint)trayAcceleration,
                                                                                            calibrationLoc);

            // Set default parameters
            initializeMotionSegment.AddAsParameter("SyncDivider", (Byte)CommandSyncDivider.MultiMotion_WithDivider);
            initializeMotionSegment.AddAsParameter("Control", ControlFlag);

            initializeMotionSegment.AddAsParameter("CurrentPosition", currentPositionInSteps);
            initializeMotionSegment.AddAsParameter("ReferenceErrorMargin", (Byte)m_InternalProxy.Properties["DefaultTrayReferenceErrorMargin"].AsInt);
            return initializeMotionSegment;
        }

        /// <summary>
        /// Returns the raw diagnostics bit. True means the tray is away from home, the opposite of
        /// IsHome.
        /// </summary>
        public bool IsTrayOptoInterrupterOpen
        {
            get
            {
                // Check if tray already in position before calibrating motor
                // Get the correct position for checking opto interrupter
                int optoPosition = m_InternalProxy.Properties["TrayStepperOptoInterrupterBit"].AsInt;
                return m_PublicProxy.Diagnostics.OptoInterrupter[optoPosition];
            }
        }

        /// <summary>
        /// Homes like Initialize but ends at the TrayInitializeWithoutHomingSteps property position
        /// instead of step 0.
        /// </summary>
        public void InitializeWithoutHoming()
        {
            int positionSteps = m_InternalProxy.Properties["TrayInitializeWithoutHomingSteps"].AsInt;
            DoInitialize(positionSteps);
        }

        public override void Initialize()
        {
            DoInitialize(0);
        }

        /// <summary>
        /// The interlock is cleared to 0 before any motion so that the homing moves are not stopped
        /// by the underrun level. The interlock is re-armed only after MoveMulti returns. When the
        /// encoder is enabled, the axis is set up with direction 0 before the segments are built.
        /// </summary>
        private void DoInitialize(int trayEndPosSteps)
        {
            m_InternalProxy.Validate();
            //Set tray underrun setting in ares proxy.
            m_InternalProxy.Interlocks.Set(AresAxes.Tray, 0);
            m_InternalProxy.SetCurrentLevelSettings(AxisID);

            if (AresInstrumentProxyGlobal.EncoderEnableFlag)
            {
                SetupMotion(0);
            }
            var initializeMotionSegments = new MotionSegmentParametersList { IsSequential = true };
            // If the opto is open, the tray is away from home. A single segment then tells the
            // controller the tray is at 20000 steps and drives it to the end position. The slower
            // door-operation speed is used while the door is open.
            if (IsTrayOptoInterrupterOpen)
            {
                string speedFlag = m_PublicProxy.Door.IsOpen ? "TraySpeedDuringDoorOperation" : "DefaultTraySpeed";
                int speed = m_InternalProxy.Properties[speedFlag].AsInt;
                // Large move needs to be in this increment to detect stalls happening
                MotionSegmentParameters initializeLargeMoveSegment = CreateInitializeMotionSegment(trayEndPosSteps, 20000, speed);  
                initializeMotionSegments.Add(initializeLargeMoveSegment);
            }
            else
            {
                // If the opto is closed, the tray first moves out from an assumed 0 to 2000 steps
                // at default speed. A second segment then restarts from an assumed 20000 and
                // returns to the end position. The list is sequential, so the two segments run in
                // order.
                MotionSegmentParameters initializeSmallMoveSegment = CreateInitializeMotionSegment(2000, 0);  
                initializeMotionSegments.Add(initializeSmallMoveSegment);
                
                MotionSegmentParameters initializeLargeMoveSegment = CreateInitializeMotionSegment(trayEndPosSteps, 20000);  
                initializeMotionSegments.Add(initializeLargeMoveSegment);
            }
            // The custom current is set only around MoveMulti and then returned to -1.
            m_InternalProxy.Motion.CustomCurrent = 613;
            m_InternalProxy.Motion.MoveMulti(initializeMotionSegments);
            m_InternalProxy.Motion.CustomCurrent = -1;

            InitializeUnderrun();
        }

        /// <summary>
        /// The underrun level is the calibration location minus
        /// DefaultTrayReferenceUnderrunPosition. For example, 1200 - 300 arms the interlock at 900
        /// steps.
        /// </summary>
        private void InitializeUnderrun()
        {
            int underrunPosition = m_InternalProxy.Properties["TrayCalibrationLocation"].AsInt -
                                   m_InternalProxy.Properties["DefaultTrayReferenceUnderrunPosition"].AsInt;
            // Set devide interlock level based on calculations for axis
            m_InternalProxy.Interlocks.Set(AresAxes.Tray, underrunPosition);
        }

        /// <summary>
        /// Sleep is delegated to the motion component for this axis only, and the parameters are
        /// ignored.
        /// </summary>
        public override void Sleep(params Object[] Parameters)
        {
            (m_InternalProxy.Motion as IComponent).Sleep(AxisID);
        }

        public override void Shutdown()
        {

        }

        public override ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        public int StepLossThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// A fixed control value is reported to the motion controller. It is sent in both
        /// SetupMotion and the homing segments.
        /// </summary>
        public override int ControlFlag
        {
            get { return 273; }
        }

        public override int DefaultReferencePosition
        {
            get { return m_InternalProxy.Properties["DefaultTrayReferencePosition"].AsInt; }
        }

        public override int DefaultAcceleration
        {
            get { return m_InternalProxy.Properties["DefaultTrayAcceleration"].AsInt; }
        }

        public override int AxisOIBit
        {
            get { return m_InternalProxy.Properties["TrayStepperOptoInterrupterBit"].AsInt; }
        }

        public override int Backlash
        {
            get { return 0; } // hardcoded no backlash needed
        }
    }
}
