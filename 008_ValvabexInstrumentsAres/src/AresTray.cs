using System;

using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Instruments.Parameters;


namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Concrete implementation of ITray
    /// This API allows control of the tray motion
    /// </summary>
    public class AresTray : ITray
    {
        #region ITray
        
        internal AresTray(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
            m_PublicProxy = Validations.NotNull(PublicProxy, "PublicProxy");
        }

        private void AssertMotionInterlock()
        {
            // A protocol marked DisableHomingInterlockChecks skips every check below; with no
            // protocol loaded the checks always run.
            if ((m_InternalProxy.Protocol != null) && ((m_InternalProxy.Protocol.Attributes & ProtocolAttributes.DisableHomingInterlockChecks) == ProtocolAttributes.DisableHomingInterlockChecks))
            {
                return;
            }

            Validations.IsTrue(m_PublicProxy.MagnetBar.IsHome, "Magnet bar extended, Tray motion prohibited", true);
            
            // Index 7 is the eighth well location; at or past it the tray is over the magnet bar,
            // so the plunger bar must also be home.
            if (Info["CurrentPosition"].AsInt >= m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[7]) // microtiter tray has travelled over the magnet bar
            {
                Validations.IsTrue(m_PublicProxy.PlungerBar.IsHome, "Plunger bar extended, Tray motion prohibited", true);
            }
        }

        public void MoveToWell(UInt32 Number)
        {
            this.MoveToWell(Number, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
        }

        public void MoveToWell(UInt32 Number, double MaxSpeed)
        {
            this.AssertMotionInterlock();

            // Wells are numbered 1 to 9 and map to TrayWellLocations[Number - 1], so well 1 uses
            // index 0.
            if (Number > 0 && Number <= 9)
            {
                m_InternalProxy.Motion.MoveTo(this.AxisID, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[Number - 1], (int)MaxSpeed);
            }
            else
            {
                // An invalid number is ignored without a move when the profiler is exclusive, and
                // throws otherwise.
                if (!m_InternalProxy.Profiler.IsExclusive)
                {
                    throw new InvalidOperationException("Not a valid well number");
                }
            }
        }

        #endregion

        #region IAresMotionAxis

        public int AxisID
        {
            get { return (int)AresAxes.TrayHorizontal; }
        }

        public int Acceleration 
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID)["Acceleration"].AsInt; }
            set { m_InternalProxy.Motion.SetAcceleration(AxisID, value); }
        }

        public int CalibrationOffset
        {
            get 
            {
                //ReferencePosition is stored in the firmware so when SetCalibrationOffset is called everything fine
                //So CalibrationOffset should be remained unchanged and just call the firmware interface as below
                return m_InternalProxy.Motion.GetAxisInfo(AxisID)["ReferencePosition"].AsInt;
            }
            set
            {
                // The firmware reference point, the stored TrayCalibrationLocation and the
                // property signatures must change together; signatures are regenerated last so
                // they cover the new value.
                m_InternalProxy.Motion.SetReferencePoint(AxisID, value);
                m_InternalProxy.Product.Properties.Modify("TrayCalibrationLocation", value);
                AresProperties.GenerateSignatures(m_InternalProxy.Product.Properties, m_InternalProxy.Product.Signatures);
            }
        }

        public AxisParameters Info
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID); }
        }

        public double StepSizeInMm
        {
            get { return m_InternalProxy.Properties["StepSizeHorizontalInMm"].AsDouble; }
        }

        public bool IsHome
        {
            // An open opto interrupter means the tray is away from home, so the bit is inverted
            // here.
            get { return !m_PublicProxy.Diagnostics.OptoInterrupter[m_InternalProxy.Properties["TrayStepperOptoInterrupterBit"].AsInt]; }
        }

        public void MoveTo(double Location, double MaxSpeed)
        {
            AssertMotionInterlock();
            // Location is in millimetres and is converted to motor steps with the horizontal step
            // size before the firmware call.
            int destinationInSteps = MotionUtils.ConvertToSteps(Location, StepSizeInMm); 
            m_InternalProxy.Motion.MoveTo(AxisID, destinationInSteps, (int)MaxSpeed);
        }

        public void MoveTo(double Location)
        {
            this.MoveTo(Location, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
        }

        public void MoveBy(double Delta, double MaxSpeed)
        {
            AssertMotionInterlock();

            int deltaInSteps = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            m_InternalProxy.Motion.MoveBy(AxisID, deltaInSteps, (int)MaxSpeed);
        }

        public void MoveBy(double Delta)
        {
            this.MoveBy(Delta, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
        }

        #endregion

        #region IUsageMetrics

        public UInt32 UtilizationCount
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region IInitializable
        private MotionSegmentParameters CreateInitializeMotionSegment(int locationInSteps, int currentPositionInSteps)
        {
            int speed = m_InternalProxy.Properties["DefaultTraySpeed"].AsInt;
            return CreateInitializeMotionSegment(locationInSteps, currentPositionInSteps, speed);
        }

        /// <summary>
        /// Homing uses the stored TrayCalibrationLocation, so a changed CalibrationOffset takes
        /// effect at the next initialisation.
        /// </summary>
        private MotionSegmentParameters CreateInitializeMotionSegment(int locationInSteps, int currentPositionInSteps, int speed)
        {
            int homing = m_InternalProxy.Properties["TrayCalibrationLocation"].AsInt;
            int acceleration = m_InternalProxy.Properties["DefaultTrayAcceleration"].AsInt;
            MotionSegmentParameters retVal = new MotionSegmentParameters(AxisID, locationInSteps, (uint)speed, (UInt32)acceleration, homing);
            retVal.AddAsParameter("SyncDivider", (byte)'S');
            retVal.AddAsParameter("Control", 0);
            retVal.AddAsParameter("CurrentPosition", currentPositionInSteps);
            Byte trayReferenceErrorMargin = (Byte)m_InternalProxy.Properties["DefaultTrayReferenceErrorMargin"].AsInt;
            retVal.AddAsParameter("ReferenceErrorMargin", trayReferenceErrorMargin);
            return retVal;
        }

        public bool IsTrayOptoInterrupterOpen
        {
            get
            {
                bool[] opticalInterrupters = m_PublicProxy.Diagnostics.OptoInterrupter;
                int trayStepperOptoInterrupterBit = m_InternalProxy.Properties["TrayStepperOptoInterrupterBit"].AsInt;
                return opticalInterrupters[trayStepperOptoInterrupterBit];
            }
        }

        public void InitializeWithoutHoming()
        {
            // move the tray off the position of the opto interrupter so it can be subsequently initialized.
            int trayEndPosSteps = m_InternalProxy.Properties["TrayInitializeWithoutHomingSteps"].AsInt;
            // Initialisation ends at this configured step position instead of 0.
            DoInitialize(trayEndPosSteps);
        }


        public void Initialize()
        {
            DoInitialize(0);
        }

        private void DoInitialize(int trayEndPosSteps)
        {
            // The tray interlock is cleared before moving so the homing travel is not blocked by
            // the previous underrun limit.
            m_InternalProxy.Validate();

            // Clear the interlocks for this axis, since we slammed into the end anyway
            m_InternalProxy.Interlocks.Set(AresAxes.TrayHorizontal, 0);

            // needed to set the appropriate magnification factor so that stepper is able to move successfully
            m_InternalProxy.SetCurrentLevelSettings(AxisID);

            // Directly calling the firmware does not allow for sequential commands, so using the MoveMulti command to accomplish this
            MotionSegmentParametersList list = new MotionSegmentParametersList();
            // Segments must run one after another; the second one in the occluded case depends on
            // the first finishing.
            list.IsSequential = true;

            if (IsTrayOptoInterrupterOpen)
            {
                // In the case where the tray is already clear of the optical sensor use the amount needed to reach the optical sensor to seat the stepper as well as to move to the desired end position
                const int fullRangeOfMotion = 6000;
                // A slower configured speed is used while the door is open.
                string speed = m_PublicProxy.Door.IsOpen ? "TraySpeedDuringDoorOperation" : "DefaultTraySpeed";
                // Claiming the current position is 6000 steps makes the firmware travel the full
                // range back to the sensor before stopping at the end position.
                MotionSegmentParameters c = CreateInitializeMotionSegment(trayEndPosSteps, fullRangeOfMotion, m_InternalProxy.Properties[speed].AsInt);

                list.Add(c);
            }
            else
            {
                const int magnetBarOptoSensorWindowOffset = 1500; // steps offset from opto sensor so that a normal initialization can occur

                // In the case where the tray is under the optical sensor (due to power cycling in the occluded position) use the amount needed to seat the stepper and reach the optical sensor as well as to move to the desired end position
                MotionSegmentParameters a = CreateInitializeMotionSegment(magnetBarOptoSensorWindowOffset, 0);
                // Under the sensor, the tray first moves 1500 steps out of the sensor window, then
                // a normal homing segment starts from there.
                list.Add(a);

                MotionSegmentParameters b = CreateInitializeMotionSegment(trayEndPosSteps, magnetBarOptoSensorWindowOffset);
                list.Add(b);
            }
            m_InternalProxy.Motion.MoveMulti(list);
            // The underrun interlock is set only after the multi-move completes, since it would
            // limit the homing travel.
            InitializeUnderrun();
        }

        private void InitializeUnderrun()
        {
            // This sets the "Underrun" interlock, i.e. the horizontal carriage can't move in the -'ve location beyond this limit          
            int underrun = m_InternalProxy.Properties["TrayCalibrationLocation"].AsInt - m_InternalProxy.Properties["DefaultTrayReferenceUnderrunPosition"].AsInt;
            // Example: a calibration location of 200 with an underrun position of 50 puts the
            // limit at 150 steps.
            m_InternalProxy.Interlocks.Set(AresAxes.TrayHorizontal, underrun);
        }

        #endregion

        #region Power tree management

        public void Sleep(params object[] Parameters)
        {
            ((IComponent)m_InternalProxy.Motion).Sleep(this.AxisID);
        }

        #endregion

        #region Shutdown and kill management

        public void Shutdown()
        {
        }

        #endregion

        #region IComponent

        public ComponentErrorHandling ErrorHandling { get; set; }

        public Int32 StepLossThreshold { get; set; }

        #endregion

        #region Members

        private IAresInternal m_InternalProxy = null;
        private IAres m_PublicProxy = null;

        #endregion
    }
}
