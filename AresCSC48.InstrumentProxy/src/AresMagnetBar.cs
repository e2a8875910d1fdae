/*
 * Drives the magnet bar as motion axis 2 of an Ares instrument, turning millimetre requests into
 * controller step commands through the internal proxy's Motion interface. Most moves and shakes
 * first read the plunger bar's position on axis 1 and refuse any target above it unless the
 * profiler is in exclusive mode. With the global encoder flag set, moves are wrapped so that
 * working current is applied for the motion and holding current is restored afterwards. Settings
 * such as speeds, accelerations and step size are read from the proxy's Properties on every access
 * rather than cached.
 */
using System;
using Valvabex.Generics;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Instruments.Parameters;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Several members required by the interfaces throw NotSupportedException instead of returning
    /// a value, so callers must not rely on them for this axis.
    /// </summary>
    public class AresMagnetBar : AxisMotion, IMagnetBar
    {
        /// <summary>
        /// Public proxy, used here only to initialize the combined plunger and magnet bar assembly.
        /// </summary>
        private IAres m_PublicProxy;
        /// <summary>
        /// Internal proxy that carries motion commands, properties, product data and the profiler
        /// mode; both proxies are rejected at construction if null.
        /// </summary>
        private IAresInternal m_InternalProxy;
        internal AresMagnetBar(IAres PublicProxy, IAresInternal InternalProxy)
            : base(PublicProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
            m_PublicProxy = Validations.NotNull(PublicProxy, "PublicProxy");
        }

        public override int AxisID
        {
            get { return 2; }
        }

        public override int Acceleration
        {
            // Reads the live value from the controller's axis info on each call rather than
            // returning a stored value.
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID)["Acceleration"].AsInt; }
            set { m_InternalProxy.Motion.SetAcceleration(AxisID, value); }
        }

        public override int CalibrationOffset
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID)["ReferencePosition"].AsInt; }
            // The controller reference point is set first, then the product property, and then
            // signatures are regenerated from the modified properties so they match the new
            // calibration value.
            set
            {
                m_InternalProxy.Motion.SetReferencePoint(AxisID, value);
                m_InternalProxy.Product.Properties.Modify("MagnetCalibrationLocation", value);
                AresProperties.GenerateSignatures(m_InternalProxy.Product.Properties, m_InternalProxy.Product.Signatures);
            }
        }

        public override AxisParameters Info
        {
            get { return m_InternalProxy.Motion.GetAxisInfo(AxisID); }
        }

        public override void Initialize()
        {
            // Stores the low-current level for this axis locally; it has no effect until
            // SetCurrentLevelSettings sends it to the controller below.
            m_InternalProxy.Motion.CurrentLevelSettings[AxisID].Assign(SetCurrent.Level.messageCurrentLevelLow, 0, m_InternalProxy.Properties["LowCurrentSpeedThreshold"].AsInt);
            if (AresInstrumentProxyGlobal.EncoderEnableFlag == true)
                this.SetupMotion(1);

            m_InternalProxy.SetCurrentLevelSettings(AxisID);
            // Runs after this axis's current settings have been sent, so the shared bar
            // initialization starts with them in place.
            m_PublicProxy.PlungerAndMagnetBars.Initialize();
        }

        public override double StepSizeInMm
        {
            get { return m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble; }
        }

        public override int DefaultSpeed
        {
            get { return m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt; }
        }

        public override void Sleep(params object[] Parameters)
        {
            m_InternalProxy.Motion.Sleep(AxisID);
        }

        public override void Shutdown()
        {
        }

        public override PositionMap PositionMap
        {
            get { throw new NotSupportedException(); }
        }

        public override ComponentErrorHandling ErrorHandling { get; set; }

        public override bool IsHome
        {
            // Reports home for any position at or below 30 steps, not only at exactly zero.
            get { return Info["CurrentPosition"].AsInt <= 30; }
        }

        /// <summary>
        /// Speed is divided by VerticalMotionSpeedGain and truncated to int; for example MaxSpeed
        /// 500 with a gain of 2.5 gives 200.
        /// </summary>
        public override void MoveTo(double Location, double MaxSpeed)
        {
            int steps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
            AxisParameters plungerInfo = m_InternalProxy.Motion.GetAxisInfo(1);
            // The absolute target in steps is compared with the plunger's current step position,
            // so a target equal to the plunger position is still allowed.
            if (steps > plungerInfo["CurrentPosition"].AsInt && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
            if (AresInstrumentProxyGlobal.EncoderEnableFlag == false)
                this.m_InternalProxy.Motion.MoveTo(AxisID, steps, (int)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            else
            {
                SetWorkingCurrent();
                (m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");
                // The finally block restores holding current even when the move throws, so a
                // failed move does not leave the axis at working current.
                try
                {
                    m_InternalProxy.Motion.MoveTo(AxisID, steps, (int)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
                }
                finally
                {
                    SetHoldingCurrent();
                }

            }

        }

        public override void MoveTo(double Location)
        {
            // DefaultMagnetBarSpeed is read as an int and goes through the same gain division as
            // an explicit speed.
            MoveTo(Location, m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        public override void MoveBy(double Delta, double MaxSpeed)
        {
            int steps = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            // The relative move is checked as current position plus delta; for example magnet at
            // 100, delta of 50 steps and plunger at 140 gives 150, which throws.
            int magnetSteps = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;
            int plungerSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;
            if (magnetSteps + steps > plungerSteps && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new Exception("Plunger bar is in the way of magnet bar");

            }
            if (AresInstrumentProxyGlobal.EncoderEnableFlag == false)
                this.m_InternalProxy.Motion.MoveBy(AxisID, steps, (int)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            else
            {
                SetWorkingCurrent();
                (m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");
                try
                {
                    this.m_InternalProxy.Motion.MoveBy(AxisID, steps, (int)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
                }
                finally
                {
                    SetHoldingCurrent();
                }
            }


        }

        public override void MoveBy(double Delta)
        {
            MoveBy(Delta, m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        /// <summary>
        /// Shared collision guard for the range-based shakes; it does nothing in exclusive profiler
        /// mode.
        /// </summary>
        private void VerifyPlungerBarNotInTheAway(int magnetPositionInSteps)
        {
            if (m_InternalProxy.Profiler.IsExclusive)
                return;
            int plungerSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;
            if (magnetPositionInSteps > plungerSteps)
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
        }
        public void Shake(double RangeTop, double RangeBottom, int Cycles, double Speed)
        {
            int stepTop = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int stepBottom = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            // Only the bottom bound is passed to the collision guard.
            VerifyPlungerBarNotInTheAway(stepBottom);
            Shake shake = new Shake(Cycles, (int)Speed);
            ShakedAxis shakedAxis = new ShakedAxis(AxisID, stepTop, stepBottom);
            m_InternalProxy.Motion.Shake(shake, shakedAxis);
        }

        public void Shake(double Delta, int Cycles, double Speed)
        {
            // Both positions are read before the window is built, so the checks use positions from
            // the moment of the call.
            int magnetSteps = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;
            int plungerSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;
            // The shake window is centred on the current position; for example magnet at 100 and a
            // delta of 40 steps gives 60 to 140.
            int minShakePositionInSteps = magnetSteps - MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            int maxShakePositionInSteps = magnetSteps + MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
            // A negative lower bound is refused outside exclusive mode, which keeps the shake from
            // running below the home position.
            if (minShakePositionInSteps < 0 && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new Exception("Shake amplitude will resonate beyond home position");
            }
            if (maxShakePositionInSteps > plungerSteps && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new Exception("Plunger bar is in the way of magnet bar");
            }
            // The step bounds are passed to the controller directly, as they are already in steps.
            Shake shake = new Shake(Cycles, (int)Speed);
            m_InternalProxy.Motion.Shake(shake, new ShakedAxis(AxisID, minShakePositionInSteps, maxShakePositionInSteps));
        }

        public void Shake(double RangeTop, double RangeBottom, double Frequency, TimeSpan Time)
        {
            int stepTop = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int stepBottom = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            VerifyPlungerBarNotInTheAway(stepBottom);
            Shake shake = new Shake(Frequency, Time);
            // Unlike the cycle-based overload, this one also hands the step size to the controller
            // structure along with the bounds.
            ShakedAxis shakedAxis = new ShakedAxis(AxisID, stepTop, stepBottom, StepSizeInMm);
            m_InternalProxy.Motion.Shake(shake, shakedAxis);
        }

        public void Shake(double frequency, TimeSpan Time, double Delta = 0)
        {
            throw new NotSupportedException();
        }

        public TimeSpan UtilizationTime
        {
            get { throw new NotSupportedException(); }
        }

        public uint UtilizationCount
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Plain stored value; nothing in this class reads it.
        /// </summary>
        public int StepLossThreshold
        {
            get;
            set;
        }

        public override int ControlFlag
        {
            get { return 272; }
        }

        public override int DefaultReferencePosition
        {
            get { return m_InternalProxy.Properties["DefaultMagnetBarReferencePosition"].AsInt; }
        }

        public override int DefaultAcceleration
        {
            get { return m_InternalProxy.Properties["DefaultMagnetBarAcceleration"].AsInt; }
        }

        public override int AxisOIBit
        {
            // The opto-interrupter bit comes from properties, so it can differ between instruments
            // without changing code.
            get { return m_InternalProxy.Properties["MagnetStepperOptoInterrupterBit"].AsInt; }
        }

        public override int Backlash
        {
            // The magnet bar always reports zero backlash.
            get { return 0; }
        }
    }
}
