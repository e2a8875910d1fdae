/*
 * Controls the plunger bar on motion axis 1 and runs its tray-based sequences: eject, engage, tap
 * cartridges and tap elution tubes. These sequences also drive the magnet bar and tray, and motion
 * axis 3, which is positioned from the "TrayWellLocations" table. Every sequence first sends the
 * magnet bar to 0 and homes the plunger, so the plunger's guard passes. That guard rejects a
 * target below the magnet bar's current position unless the profiler is exclusive. Steps that need
 * the interlock released re-engage it in a finally block. The tap sequences swap in a tap-specific
 * StepLossThreshold and restore the plunger default the same way.
 */
using System;
using Valvabex.Generics;
using Valvabex.Instruments.Parameters;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares
{
    public class AresPlungerBar : IPlungerBar
    {
        IAres m_PublicProxy;
        IAresInternal m_InternalProxy;

        internal AresPlungerBar(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = Validations.NotNull(PublicProxy, "PublicProxy");
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
        }

        public void MoveToHome()
        {
            // The parameterless moves read the default speed from "DefaultPlungerBarSpeed" and go
            // through MoveToStep, so the magnet-bar guard still applies.
            int speed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
            MoveToHome(speed);
        }

        public void MoveToHome(int speed)
        {
            // The home location is stored in steps, so no millimetre conversion is done.
            int flagposition = m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt;
            MoveToStep(flagposition, speed);
        }

        public void MoveToPickUpLocation()
        {
            int speed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
            MoveToPickUpLocation(speed);
        }

        public void MoveToPickUpLocation(int speed)
        {
            int position = m_InternalProxy.Properties["PlungerPickUpLocation"].AsInt;
            MoveToStep(position, speed);
        }

        public void Eject()
        {
            // The magnet bar goes to 0 first. This keeps the plunger's guard from rejecting the
            // moves that follow.
            m_PublicProxy.MagnetBar.MoveTo(0);

            MoveToHome();

            // move the well plate to well 8 - eject location
            m_PublicProxy.Tray.MoveToWell(8);

            // move plunger bar to eject location
            MoveToPickUpLocation();

            // release interlock
            m_PublicProxy.Diagnostics.Interlock = false;
            // The interlock stays released only for the axis-3 move and the homing. The finally
            // block re-engages it even if either step throws.
            try
            {
                // move to eject cone
                m_InternalProxy.Motion.MoveTo(3, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[8 - 1] + m_InternalProxy.Properties["PlungerApertureOffset"].AsInt, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);

                // raise the cone
                MoveToHome();
            }
            finally
            {
                // engage interlock
                m_PublicProxy.Diagnostics.Interlock = true;
            }

        }

        public void Engage(uint Number)
        {

            // Numbers outside 1 to 9 are rejected only outside exclusive mode. The number selects
            // entry Number - 1 of the well table.
            if ((Number < 1) || (Number > 9))
            {
                if (!m_InternalProxy.Profiler.IsExclusive)
                {
                    throw new ArgumentOutOfRangeException("Number");
                }
            }

            m_PublicProxy.MagnetBar.MoveTo(0);

            MoveToHome();

            // Axis 3 first goes to the well location plus the aperture offset. Once the plunger is
            // at pick-up, it moves to the well location minus the engage adjustment.
            m_InternalProxy.Motion.MoveTo(3, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[(int)(Number - 1)] + m_InternalProxy.Properties["PlungerApertureOffset"].AsInt, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);

            // position the plunger in the eject position above wells plate 
            MoveToPickUpLocation();

            // release the interlock
            m_PublicProxy.Diagnostics.Interlock = false;
            try
            {
                // stretch the cone from the eject bracket
                m_InternalProxy.Motion.MoveTo(3, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[(int)(Number - 1)] - m_InternalProxy.Properties["PlungerEngageAdjustment"].AsInt, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);

                // raise the cone
                MoveToHome();
            }
            finally
            {
                // engage the interlock
                m_PublicProxy.Diagnostics.Interlock = true;
            }
        }

        public void Tap()
        {
            // This step offset is added to the location of well 8, the same well that Eject uses.
            int tapOffsetFromWellBottom = 724;

            m_PublicProxy.MagnetBar.MoveTo(0);
            MoveToHome();
            m_InternalProxy.Motion.MoveTo(3, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[8 - 1] + tapOffsetFromWellBottom, m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
            // While tapping, a tap-specific allowed step loss replaces the default. The default is
            // restored after homing, or when a move fails.
            StepLossThreshold = m_InternalProxy.Properties["PlungerTapAllowedStepLoss"].AsInt;
            try
            {
                // The tap location is already in steps and uses the default speed. The raised
                // threshold therefore covers both this move and the return home.
                MoveToStep(m_InternalProxy.Properties["PlungerTapLocation"].AsInt);
                MoveToHome();
            }
            finally
            {
                // The value restored here is the plunger default from properties, not the value
                // that was set before the call.
                StepLossThreshold = m_InternalProxy.Properties["DefaultStepLossThresholdPlungerBar"].AsInt;
            }
        }

        public void TapCartridges(int well)
        {
            // As in Engage, out-of-range wells throw only when the profiler is not exclusive.
            if ((well < 1) || (well > 9))
            {
                if (!m_InternalProxy.Profiler.IsExclusive)
                {
                    throw new ArgumentOutOfRangeException("well");
                }
            }

            m_PublicProxy.MagnetBar.MoveTo(0);
            MoveToHome();
            // Unlike Tap and Eject, axis 3 goes to the bare well location with no offset added.
            m_InternalProxy.Motion.MoveTo(3, m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[well - 1], m_InternalProxy.Properties["DefaultTraySpeed"].AsInt);
            StepLossThreshold = m_InternalProxy.Properties["PlungerTapCartridgeAllowedStepLoss"].AsInt;
            try
            {
                MoveToStep(m_InternalProxy.Properties["PlungerTapCartridgeSteps"].AsInt);
                MoveToHome();
            }
            finally
            {
                StepLossThreshold = m_InternalProxy.Properties["DefaultStepLossThresholdPlungerBar"].AsInt;
            }
        }
        
        public void TapElutionTubes()
        {
            m_PublicProxy.MagnetBar.MoveTo(0);
            MoveToHome();
            m_PublicProxy.Tray.MoveToWell(9);
            // The interlock is released for the tap and re-engaged after the bar returns home, or
            // when a move fails.
            m_PublicProxy.Diagnostics.Interlock = false;
            try
            {
                // The elution-tube location is in millimetres, so MoveTo converts it to steps
                // before the guarded move.
                double location = m_InternalProxy.Properties["PlungerTapElutionTubesLocationMm"].AsDouble;
                double speed = (double)m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
                MoveTo(location, speed);

                MoveToHome();
            }
            finally
            {
                m_PublicProxy.Diagnostics.Interlock = true;
            }
        }

        public int AxisID
        {
            // The fixed axis number is 1. The guards read axis 2 as the magnet bar.
            get { return 1; }
        }

        public int Acceleration
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID)["Acceleration"].AsInt; }
            set { m_InternalProxy.Motion.SetAcceleration(AxisID, value); }
        }

        public int CalibrationOffset
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID)["ReferencePosition"].AsInt; }
            set
            {
                // The calibration setter follows the same order as the magnet bar's: the axis
                // reference is set first, then "PlungerCalibrationLocation" is stored, then the
                // signatures are regenerated.
                m_InternalProxy.Motion.SetReferencePoint(AxisID, value);
                m_InternalProxy.Product.Properties.Modify("PlungerCalibrationLocation", value);
                AresProperties.GenerateSignatures(m_InternalProxy.Product.Properties, m_InternalProxy.Product.Signatures);
            }
        }

        public AxisParameters Info
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID); }
        }

        public double StepSizeInMm
        {
            get { return m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble; }
        }

        public void Initialize()
        {
            m_InternalProxy.SetCurrentLevelSettings(AxisID);
            m_PublicProxy.PlungerAndMagnetBars.Initialize();
        }

        public void Sleep(params object[] Parameters)
        {
            m_InternalProxy.Motion.Sleep(AxisID);
        }

        public void Shutdown()
        {
        }

        public ComponentErrorHandling ErrorHandling { get; set; }

        public bool IsHome
        {
            get
            {
                // Homing counts as done within 20 steps above the home location. With a home of
                // 100, any position up to 120 is home.
                int Tolerance = m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt + 20;
                return Info["CurrentPosition"].AsInt <= Tolerance;
            }
        }

        public void MoveTo(double Location, double MaxSpeed)
        {
            int steps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
            MoveToStep(steps, MaxSpeed);
        }

        public void MoveTo(double Location)
        {
            MoveTo(Location, (double)m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt);
        }

        public void MoveToStep(int steps)
        {
            MoveToStep(steps, (double)m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt);
        }

        public void MoveToStep(int steps, double speed)
        {
            int magnetPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
            
            // The plunger may not go below the magnet bar's current position. With the magnet at
            // 800, a target of 799 throws unless the profiler is exclusive.
            if ((steps < magnetPositionInSteps) && (!m_InternalProxy.Profiler.IsExclusive))
            {
                throw new Exception("Magnet bar is in the way of plunger bar");
            }

            m_InternalProxy.Motion.MoveTo(AxisID, steps, (int)speed);
        }

        public void MoveBy(double Delta, double MaxSpeed)
        {
            int deltaInSteps = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            int magnetPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
            int plungerCurrentPosition = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;
            // The guard compares the position after the move. At 1000 with a delta of -300 steps
            // and the magnet at 800, the result of 700 throws.
            if ((plungerCurrentPosition + deltaInSteps < magnetPositionInSteps) && (!m_InternalProxy.Profiler.IsExclusive))
            {
                throw new Exception("Magnet bar is in the way of plunger bar");
            }
            m_InternalProxy.Motion.MoveBy(AxisID, deltaInSteps, (int)MaxSpeed);
        }

        public void MoveBy(double Delta)
        {
            MoveBy(Delta, (double)m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt);
        }

        private void VerifyMagnetBarNotInTheAway(int plungerPositionInSteps)
        {
            // In exclusive mode the magnet position is not read at all.
            if (m_InternalProxy.Profiler.IsExclusive)
            {
                return;
            }
            int magnetPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
            if (plungerPositionInSteps < magnetPositionInSteps)
            {
                throw new Exception("Magnet bar is in the way of plunger bar");
            }
        }


        public void Shake(double RangeTop, double RangeBottom, int Cycles, double Speed)
        {

            int stepTop = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int stepBottom = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);

            // Only the top of the range is checked against the magnet bar here.
            VerifyMagnetBarNotInTheAway(stepTop);
            Shake shakeDef = new Shake(Cycles, (int)Speed);
            ShakedAxis shakeAxis = new ShakedAxis(AxisID, stepTop, stepBottom);
            
            Shake(shakeDef, shakeAxis);

        }

        public void Shake(double Delta, int Cycles, double Speed)
        {
            int magnetPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
            int plungerPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;

            // The range is centred on the plunger's current position. At 2000 with 150 steps of
            // delta, it runs from 1850 to 2150.
            int stepBottom = plungerPositionInSteps - MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            int stepTop = plungerPositionInSteps + MotionUtils.ConvertToSteps(Delta, StepSizeInMm);

            if (stepBottom < 0 && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new Exception("Shake amplitude will resonate beyond home position");
            }
            // Here the bottom of the range is compared with the magnet position, so 1850 throws if
            // the magnet bar is at 1900.
            if ( (stepBottom < magnetPositionInSteps)  && (!m_InternalProxy.Profiler.IsExclusive))
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
            // The step values are passed straight to the shake definition without further conversion,
            // the one nearer home (stepBottom here) first as before.
            Shake(new Shake(Cycles, (int)Speed), new ShakedAxis(AxisID, stepBottom, stepTop));
        }

        public void Shake(double RangeTop, double RangeBottom, double Frequency, TimeSpan Time)
        {
            
            int stepTop = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int stepBottom = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            
            VerifyMagnetBarNotInTheAway(stepTop);

            Shake shakeDef = new Shake(Frequency, Time);
            ShakedAxis shakeAxis = new ShakedAxis(AxisID, stepTop, stepBottom, StepSizeInMm);
            Shake(shakeDef, shakeAxis);
        }


        protected void Shake(Shake shakeDef, ShakedAxis shakeAxis)
        {
            // A single axis is wrapped in a list, combined with the shake definition, and passed
            // to the motion interface as one parameter set.
            List<ShakedAxis> shakedAxis = new List<ShakedAxis> { shakeAxis };
            ShakeParameters localParams = new ShakeParameters(shakeDef, shakedAxis);
            m_InternalProxy.Motion.Shake(localParams);
        }

        /// <summary>
        /// The tap sequences set and restore this value. This class does not read it.
        /// </summary>
        public int StepLossThreshold { get; set; }
    }
}
