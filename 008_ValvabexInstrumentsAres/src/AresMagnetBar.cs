/*
 * Controls the magnet bar on motion axis 2 and guards every move against the plunger bar on axis
 * 1. The guard rejects a target step count above the plunger's current position unless the
 * profiler is in exclusive mode. Millimetre inputs become steps with the shared vertical step
 * size. Moves and shakes are then handed to the internal motion interface. Initialization is
 * delegated to the combined plunger-and-magnet-bar component.
 */
using System;
using Valvabex.Generics;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Ares
{
    public class AresMagnetBar : IMagnetBar
    {
        private IAres m_PublicProxy;
        private IAresInternal m_InternalProxy;

        internal AresMagnetBar(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
            m_PublicProxy = Validations.NotNull(PublicProxy, "PublicProxy");
        }

        public int AxisID
        {
            // The axis number is fixed. The collision checks below read axis 1 directly as the
            // plunger bar.
            get { return 2; }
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
                // The new reference point is applied to the axis before it is stored as
                // "MagnetCalibrationLocation". The product signatures are then regenerated so that
                // they cover the modified properties.
                m_InternalProxy.Motion.SetReferencePoint(AxisID, value);
                m_InternalProxy.Product.Properties.Modify("MagnetCalibrationLocation", value);
                AresProperties.GenerateSignatures(m_InternalProxy.Product.Properties, m_InternalProxy.Product.Signatures);
            }
        }

        public AxisParameters Info
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID); }
        }

        public void Initialize()
        {
            // Current-level settings for this axis are applied before the shared bar
            // initialization runs.
            m_InternalProxy.SetCurrentLevelSettings(AxisID);
            m_PublicProxy.PlungerAndMagnetBars.Initialize();
        }

        public double StepSizeInMm
        {
            get { return m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble; }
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
            // Any position of 30 steps or fewer counts as home.
            get { return Info["CurrentPosition"].AsInt <= 30; }
        }

        public void MoveTo(double Location, double MaxSpeed)
        {
            int steps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
            AxisParameters plungerAxisInfo = m_InternalProxy.Motion.GetAxisInfo(1);
            // The target is compared with the plunger's position at the moment of the call. With
            // the plunger at 5000 steps, a target of 5001 steps throws unless the profiler is
            // exclusive.
            if ( (steps > plungerAxisInfo["CurrentPosition"].AsInt) && (!m_InternalProxy.Profiler.IsExclusive) )
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
            // The speed is truncated to an integer, so 12.9 becomes 12.
            m_InternalProxy.Motion.MoveTo(AxisID, steps, (int)MaxSpeed);
        }

        public void MoveTo(double Location)
        {
            MoveTo(Location, (double)m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        public void MoveBy(double Delta, double MaxSpeed)
        {
            int stepsToMove = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            int magnetBarCurrentPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;
            int plungerBarCurrentPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;

            // The check uses the resulting position, not the delta. With the magnet at 1000, the
            // plunger at 1500 and a delta of 600 steps, the total of 1600 throws.
            if ((magnetBarCurrentPositionInSteps + stepsToMove > plungerBarCurrentPositionInSteps) && (!m_InternalProxy.Profiler.IsExclusive))
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
            m_InternalProxy.Motion.MoveBy(AxisID, stepsToMove, (int)MaxSpeed);
        }

        public void MoveBy(double Delta)
        {
            MoveBy(Delta, (double)m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        private void VerifyPlungerBarNotInTheAway(int magnetPositionInSteps)
        {
            // In exclusive mode no position is read and no check is made.
            if (m_InternalProxy.Profiler.IsExclusive)
            {
                return;
            }

            int plungerPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;
            if (magnetPositionInSteps > plungerPositionInSteps)
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
        }

        public void Shake(double RangeTop, double RangeBottom, int Cycles, double Speed)
        {
            int stepTop = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int stepBottom = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            // Both the bottom and the top arguments are checked against the plunger bar position.
            VerifyPlungerBarNotInTheAway(stepBottom);
            VerifyPlungerBarNotInTheAway(stepTop);

            // The cycle-count form of the shake passes top and bottom to the axis in that order.
            Shake shakeDef = new Shake(Cycles, (int)Speed);
            ShakedAxis shakeAxis = new ShakedAxis(AxisID, stepTop, stepBottom);

            m_InternalProxy.Motion.Shake(shakeDef, shakeAxis);
        }

        public void Shake(double Delta, int Cycles, double Speed)
        {
            int magnetPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;
            int plungerPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;

            // The range is centred on the current position. At 1000 steps with a delta worth 200
            // steps, the bottom is 800 and the top is 1200.
            int stepBottom = magnetPositionInSteps - MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            int stepTop = magnetPositionInSteps + MotionUtils.ConvertToSteps(Delta, StepSizeInMm);

            // Only this overload also rejects a range that would reach below step 0.
            if (stepBottom < 0 && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new Exception("Shake amplitude will resonate beyond home position");
            }
            if ( (stepTop > plungerPositionInSteps) && (!m_InternalProxy.Profiler.IsExclusive))
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
            // The values here are already in steps, so they are passed to the motion controller
            // directly, the one nearer home (stepBottom here) first as before.
            Shake shakeDef = new Shake(Cycles, (int)Speed);
            m_InternalProxy.Motion.Shake(shakeDef, new ShakedAxis(AxisID, stepBottom, stepTop));
        }

        public void Shake(double RangeTop, double RangeBottom, double Frequency, TimeSpan Time)
        {

            int stepTop = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int stepBottom = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            VerifyPlungerBarNotInTheAway(stepBottom);
            VerifyPlungerBarNotInTheAway(stepTop);

            // This form is driven by frequency and duration rather than cycles. The axis also
            // receives the step size, while the range checks still work in steps.
            Shake shakeDef = new Shake(Frequency, Time);
            ShakedAxis shakeAxis = new ShakedAxis(AxisID, stepTop, stepBottom, StepSizeInMm);

            m_InternalProxy.Motion.Shake(shakeDef, shakeAxis);
        }

        /// <summary>
        /// The value is only stored here and is not read anywhere in this class.
        /// </summary>
        public int StepLossThreshold { get; set; }
    }
}
