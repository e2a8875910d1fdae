/*
 * Provides the shared behaviour for a single stepper axis driven through the host proxy's Motion
 * component. Subclasses supply the axis ID, step size, default speed, acceleration, reference
 * position, control flag, backlash and opto bit. The base class turns millimetre locations into
 * steps with MotionUtils and issues absolute or relative moves. Home is defined as the axis opto
 * interrupter being closed. TryInitialize uses these pieces to home the axis, and it returns a
 * MoveResult instead of throwing when the firmware reports a stall or drift. SetupMotion sends the
 * axis defaults and encoder settings.
 */
using System;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Instruments;
using Valvabex.Instruments.Ares;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Ares
{
    public abstract class AxisMotion : IAresMotion
    {
        /// <summary>
        /// The host proxy given to the constructor; all base-class motion, opto and communication
        /// calls go through it.
        /// </summary>
        protected readonly IAres m_proxy = null;

        protected log4net.ILog Logger = Valvabex.Generics.Log.Initialize();

        protected AxisMotion(IAres HostProxy)
        {
            m_proxy = HostProxy;
        }

        private const int PortNumberMotionCurrent = 6;
        #region IAxisMotion
        public abstract int AxisID { get; }

        public abstract double StepSizeInMm { get; }

        #endregion

        #region IMovementInfo
       
        public abstract PositionMap PositionMap { get; }

        #endregion

        #region IInitializable
        public virtual bool IsInitialized { get; set; }
        #endregion

        public void LogMotionInit(String message)
        {
            // The log line has the form MotionInit;Tray:message when AxisID matches an AresAxes
            // member.
            String motion = Enum.GetName(typeof(AresAxes), AxisID);
            Logger.Info(String.Format("MotionInit;{0}:{1}", motion, message));
        }

        #region ILinearMotion
        public abstract int ControlFlag { get; }

        public abstract int DefaultReferencePosition { get; }

        public abstract int DefaultAcceleration { get; }

        /// <summary>
        /// Axis OI bit position
        /// </summary>
        public abstract int AxisOIBit { get; }

        public abstract int DefaultSpeed { get; }
        public abstract int Backlash { get; }
        public abstract ComponentErrorHandling ErrorHandling { get; set; }
        #endregion

        public virtual int Acceleration
        {
            get
            {
                return m_proxy.Motion.GetAxisInfo(AxisID)["Acceleration"].AsInt;
            }
            set
            {
                m_proxy.Motion.SetAcceleration(AxisID, value);
            }
        }

        public virtual int CalibrationOffset
        {
            get
            {
                return m_proxy.Motion.GetAxisInfo(AxisID)["ReferencePosition"].AsInt; ;
            }
            set
            {
                m_proxy.Motion.SetReferencePoint(AxisID, value);
            }
        }

        public virtual AxisParameters Info
        {
            get
            {
                return m_proxy.Motion.GetAxisInfo(AxisID);
            }
        }

        public virtual void Shutdown()
        {
        }

        public virtual void Sleep(params Object[] Parameters)
        {
        }

        /// <summary>
        /// Sends a setup command built from the subclass defaults, then configures the encoder with
        /// a move-to-home reaction for both stalls and drifts. The direction argument is passed
        /// through to the encoder setup.
        /// </summary>
        public virtual void SetupMotion(int direction)
        {
            MotionSetupCommand motionSetupCommand = new MotionSetupCommand
            {
                Axis = AxisID,
                ReferencePosition = DefaultReferencePosition,
                Speed = this.DefaultSpeed,
                Acceleration = DefaultAcceleration,
                SyncDivider = (Byte)CommandSyncDivider.MultiMotion_WithDivider,
                Control = this.ControlFlag,
                Backlash = this.Backlash
            };
            m_proxy.Context.CommunicationChannel.SendCommand(motionSetupCommand);
            m_proxy.Motion.SetEncoderParameter(AxisID, 10, StallReactionLevel.MoveToHome, DriftReactionLevel.MoveToHome, direction); // set encoder setup
        }

        /// <summary>
        /// Sets motion interlock level to the home position plus the axis error margin and determines
        /// if a stall is detected during this motion
        /// </summary>
        /// <returns>Whether a stall is detected during this motion</returns>
        public virtual MoveResult TryInitialize(int smallMoveInSteps = 200, int largeMoveInSteps = 20000, int homeMoveInSteps = 0)
        {
            // The motion component must be in exception mode, because failures are detected only
            // as exceptions in the catch below.
            Validations.IsTrue(m_proxy.Motion.ErrorHandling == ComponentErrorHandling.Exception, "Invalid motion exception mode");
            int speed = DefaultSpeed;
            LogMotionInit("Starting default initialization");
            bool isMoveHome = true;
            try
            {
                // An open opto means the axis is away from home. It is driven home directly from
                // an assumed largeMoveInSteps, and the opto must then read closed.
                bool isOptoOpen = IsOptoInterrupterOpen;
                if (isOptoOpen)
                {
                    LogMotionInit("Opto open, moving home");
                    MoveFromToSteps(largeMoveInSteps, homeMoveInSteps, speed);
                    VerifyOIClosed();
                }
                else
                {
                    // A closed opto means the axis may already be home. It moves out to
                    // smallMoveInSteps and must read open, then returns home from an assumed
                    // double that distance. With the defaults, this is 0 to 200, then 400 to 0.
                    LogMotionInit("Opto closed, moving out (small)");
                    isMoveHome = false;
                    MoveFromToSteps(homeMoveInSteps, smallMoveInSteps, speed);
                    VerifyOIOpen();

                    LogMotionInit("Moving home (large)");
                    isMoveHome = true;
                    MoveFromToSteps(smallMoveInSteps * 2, homeMoveInSteps, speed);
                    VerifyOIClosed();
                }
                return MoveResult.Success; 
            }
            catch (Exception ex)
            {
                // Only stall or drift errors become a result. isMoveHome reports whether the
                // failing move was heading home, since it is false only during the small outward
                // move. Any other exception is rethrown.
                bool isStallOrDrift = new FirmwareError(ex).IsStallOrDrift;
                if(isStallOrDrift)
                {
                    LogMotionInit("Stall or Drift!");
                    return new MoveResult(isStallOrDrift, isMoveHome);
                }
                throw;
            }

            finally
            {
                LogMotionInit("Ending default initialization");
            }
        }

        /// <summary>
        /// Initializes the device
        /// </summary>
        public virtual void Initialize()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves the axis from [currentLocationInSteps] to [targetLocationInSteps] in [speed]
        /// </summary>
        public void MoveFromToSteps(int currentLocationInSteps, int targetLocationInSteps, int speed)
        {

            var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift"); // Get the Status of Drift Parameter
            m_proxy.Motion.MoveFromTo(AxisID, currentLocationInSteps, targetLocationInSteps, speed);
        }

        /// <summary>
        /// Moves the axis from [currentLocationInSteps] to [targetLocationInSteps] in default speed
        /// </summary>
        public void MoveFromToSteps(int currentLocationInSteps, int targetLocationInSteps)
        {
            MoveFromToSteps(currentLocationInSteps, targetLocationInSteps, DefaultSpeed);
        }

        /// <summary>
        /// Moves a axis towards its homed position until its Opto-Interrupter is closed
        /// </summary>
        /// <remarks>
        /// The Opto-Interrupter must be opened before calling this function
        /// </remarks>
        public virtual void MoveToHome()
        {
            MoveTo(0);
            VerifyOIClosed();
        }

        /// <summary>
        /// Verifies that the axis Opto-Interrupter was opened
        /// </summary>
        public void VerifyOIOpen()
        {
            if (IsOptoInterrupterOpen == false)
                throw new Exception("Opto interrupter not open for axis " + (AresAxes)AxisID);
        }

        /// <summary>
        /// Verifies that the axis Opto-Interrupter is closed
        /// </summary>
        public void VerifyOIClosed()
        {
            if (IsOptoInterrupterOpen)
                throw new Exception("Opto interrupter not closed for axis " + (AresAxes)AxisID);
        }

        /// <summary>
        /// Returns the axis Opto-Interrupter state: motion is towards its homed position when closed
        /// </summary>
        public bool IsOptoInterrupterOpen
        {
            get
            {
                // The opto state comes from the host's AxesOI array at the subclass's AxisOIBit.
                return m_proxy.OptoInterrupters.AxesOI[AxisOIBit];
            }
        }

        public virtual bool IsHome
        {
            get
            {
                return !IsOptoInterrupterOpen;
            }
        }

        public bool GetIsHome()
        {
            return IsHome;
        }

        /// <summary>
        /// Moves the axis to specified position
        /// </summary>
        public void MoveTo(String positionID)
        {
            MoveTo(positionID, DefaultSpeed);
        }

        /// <summary>
        /// Moves the axis to specified position
        /// </summary>
        public void MoveTo(String positionID, double maxSpeed)
        {



            SetWorkingCurrent();
            var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");

            // Get Default location
            Validations.NotNullNorEmpty(positionID, "Invalid Position Id");
            // The position map must exist, and the named position must resolve to exactly one
            // coordinate.
            Validations.NotNull(PositionMap, "Invalid Position Map", true);

            double[] location = PositionMap.GetPosition(positionID);
            Validations.IsTrue(location.Length == 1, "Invalid position array size");

            // Convert Location
            int locationInSteps = MotionUtils.ConvertToSteps(location[0], StepSizeInMm);
            try
            {
                // Unlike the tray overrides, maxSpeed is sent as its integer part without any gain
                // scaling.
                m_proxy.Motion.MoveTo(AxisID, locationInSteps, (int)maxSpeed);
            }
            finally
            {
                SetHoldingCurrent();
            }

        }

        public void MoveBySteps(int steps)
        {
            SetWorkingCurrent();

            try
            {
                m_proxy.Motion.MoveBy(AxisID, steps, 0);
            }
            finally
            {
                SetHoldingCurrent();
            }
        }

        protected void SetWorkingCurrent()
        {
        }

        protected void SetHoldingCurrent()
        {
        }

        /// <summary>
        /// Moves the axis to specified location on the speed provided
        /// </summary>
        /// <param Name="Location">The loaction to move to</param>
        /// <param Name="MaxSpeed">Expresses in speed in mm/s</param>
        public virtual void MoveTo(double Location, double MaxSpeed)
        {
           

            SetWorkingCurrent();
            var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");

            // The location is converted from millimetres to steps using the subclass step size,
            // and the speed is sent truncated to an int.
            int locationInSteps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
            try
            {
                m_proxy.Motion.MoveTo(AxisID, locationInSteps, (int)MaxSpeed);
            }
            finally
            {
                SetHoldingCurrent();
            }
        }

        /// <summary>
        /// Moves the axis to specified location
        /// </summary>
        /// <param Name="Location">The loaction to move to</param>
        public virtual void MoveTo(double Location)
        {
            MoveTo(Location, DefaultSpeed);
        }

        public virtual void MoveBy(double Location, double MaxSpeed)
        {
            
            SetWorkingCurrent();
            var isDrift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");

            int locationInSteps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
            try
            {
                m_proxy.Motion.MoveBy(AxisID, locationInSteps, (int)MaxSpeed);
            }
            finally
            {
                SetHoldingCurrent();
            }
        }

        //Using default axis speed
        public virtual void MoveBy(double Location)
        {
            MoveBy(Location, DefaultSpeed);
        }
    }
    /// <summary>
    /// Holds the outcome of TryInitialize. Success has both flags false, and a failure carries the
    /// stall or drift flag along with the direction of the failing move.
    /// </summary>
    public struct MoveResult
    {
        /// <summary>
        /// Determine if it has Stall or Drift Fault
        /// </summary>
        public bool IsStallOrDrift;

        /// <summary>
        /// Determine if it is MoveHome
        /// </summary>
        public bool IsMoveHome;

        public MoveResult(bool isStallOrDrift, bool isMoveHome)
        {
            IsStallOrDrift = isStallOrDrift;
            IsMoveHome = isMoveHome;
        }
        public static readonly MoveResult Success = new MoveResult(false, false);
    }
}
