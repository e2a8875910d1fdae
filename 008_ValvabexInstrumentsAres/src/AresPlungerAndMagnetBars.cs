/*
 * Moves the plunger bar and magnet bar of an Ares instrument as one unit. Millimetre positions
 * become motor steps through the StepSizeVerticalInMm property, and both axes go to the motion
 * layer in the same call. Each move or shake builds one entry per axis with identical step
 * targets, and speed defaults to DefaultMagnetBarSpeed. Initialize reads the two opto interrupter
 * bits to pick a homing sequence, zeroes both axis interlocks before moving, and sets them to
 * calibration-minus-underrun margins once the moves are done. Sleep and StepLossThreshold forward
 * to the public proxy's separate MagnetBar and PlungerBar components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Ares
{
    public class AresPlungerAndMagnetBars : IPlungerAndMagnetBars
    {
        /// <summary>
        /// Public proxy, used here only for opto diagnostics and the separate MagnetBar and
        /// PlungerBar components.
        /// </summary>
        private IAres m_PublicProxy;
        /// <summary>
        /// Internal proxy, the source of every property lookup, motion command, interlock and
        /// current-level setting in this class.
        /// </summary>
        private IAresInternal m_InternalProxy;

        internal AresPlungerAndMagnetBars(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = Validations.NotNull(PublicProxy, "PublicProxy");
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
        }

        public void MoveTo(double Location, double MaxSpeed)
        {
            // The int cast truncates toward zero: 12.505 mm with a 0.01 mm step gives 1250.5,
            // which becomes 1250 steps.
            int locationInSteps = (int)(Location / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);

            MotionSegmentParametersList segments = new MotionSegmentParametersList();
            // Both axes receive the same absolute target, and the list is marked non-sequential,
            // unlike the sequential list that Initialize builds.
            segments.IsSequential = false;

            // Casting MaxSpeed to uint drops any fractional part.
            var moveToSegmentPlunger = new MotionSegmentParameters((int)AresAxes.PlungerBar, locationInSteps, (uint)MaxSpeed);
            var moveToSegmentMagnetBar = new MotionSegmentParameters((int)AresAxes.MagnetBar, locationInSteps, (uint)MaxSpeed);
            segments.Add(moveToSegmentPlunger);
            segments.Add(moveToSegmentMagnetBar);
            m_InternalProxy.Motion.MoveMulti(segments);

            return;
        }

        public void MoveTo(double Location)
        {
            // The magnet bar's default speed is used for both axes, including the plunger.
            MoveTo(Location, (double)m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        public void MoveBy(double Delta, double MaxSpeed)
        {
            // The delta is converted once and applied to each axis. With a 0.01 mm step, a 2 mm
            // delta gives 200 steps.
            int deltaInSteps = (int)(Delta / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);

            // Each axis's own current position is read, so an axis at 1000 steps goes to 1200 even
            // if the other axis starts elsewhere.
            int currentPositionPlunger = m_InternalProxy.Motion.GetAxisInfo((int)AresAxes.PlungerBar)["CurrentPosition"].AsInt;
            int currentPositionMagnet = m_InternalProxy.Motion.GetAxisInfo((int)AresAxes.MagnetBar)["CurrentPosition"].AsInt;

            int newLocationPlunger = currentPositionPlunger + deltaInSteps;
            int newLocationMagnet = currentPositionMagnet + deltaInSteps;

            MotionSegmentParametersList segments = new MotionSegmentParametersList();
            segments.IsSequential = false;

            var moveToSegmentPlunger = new MotionSegmentParameters((int)AresAxes.PlungerBar, newLocationPlunger, (uint)MaxSpeed);
            var moveToSegmentMagnetBar = new MotionSegmentParameters((int)AresAxes.MagnetBar, newLocationMagnet, (uint)MaxSpeed);
            segments.Add(moveToSegmentPlunger);
            segments.Add(moveToSegmentMagnetBar);
            m_InternalProxy.Motion.MoveMulti(segments);

            return;
        }

        public void MoveBy(double Delta)
        {
            MoveBy(Delta, (double)m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
            return;
        }

        /// <summary>
        /// Read from the properties on every access, so a changed step size takes effect on the
        /// next conversion.
        /// </summary>
        protected double StepSizeInMm
        {
            get { return m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble; }
        }
        public void Shake(double RangeTop, double RangeBottom, int Cycles, double Speed)
        {
            // Unlike the inline division in MoveTo, conversion here goes through
            // MotionUtils.ConvertToSteps.
            int rangeTopInSteps = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int rangeBottomInSteps = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);

            // Speed is truncated to an int for the Shake descriptor.
            var shake = new Shake(Cycles, (int)Speed);

            // Top is passed before bottom here, while the Delta overload passes bottom first.
            var plungerShake = new ShakedAxis((int)AresAxes.PlungerBar, rangeTopInSteps, rangeBottomInSteps);
            var magnetShake = new ShakedAxis((int)AresAxes.MagnetBar, rangeTopInSteps, rangeBottomInSteps);

            // The magnet entry is listed ahead of the plunger entry in every Shake overload.
            m_InternalProxy.Motion.Shake(shake, new List<ShakedAxis>() { magnetShake, plungerShake });
            return;
        }

        public void Shake(double Delta, int Cycles, double Speed)
        {
            int currentPositionMagnet = m_InternalProxy.Motion.GetAxisInfo((int)AresAxes.MagnetBar)["CurrentPosition"].AsInt;
            int currentPositionPlunger = m_InternalProxy.Motion.GetAxisInfo((int)AresAxes.PlungerBar)["CurrentPosition"].AsInt;

            // The range is centred on the magnet bar's position for both axes. Magnet at 500
            // steps, a 1 mm delta and a 0.01 mm step give bottom 400 and top 600.
            int rangeBottomInSteps = currentPositionMagnet - (int)(Delta / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            int rangeTopInSteps = currentPositionMagnet + (int)(Delta / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);

            // If the magnet sits at 50 steps, the same delta gives a bottom of -50, and this
            // throws unless the profiler is exclusive.
            if (rangeBottomInSteps < 0 && !m_InternalProxy.Profiler.IsExclusive)
                throw new Exception("Shake amplitude will resonate beyond home position");

            // These values are already in steps, so they go straight to the motion layer, the one
            // nearer home (rangeBottomInSteps here) first as before.
            var shake = new Shake(Cycles, (int)Speed);
            var plungerShake = new ShakedAxis((int)AresAxes.PlungerBar, rangeBottomInSteps, rangeTopInSteps);
            var magnetShake = new ShakedAxis((int)AresAxes.MagnetBar, rangeBottomInSteps, rangeTopInSteps);
            m_InternalProxy.Motion.Shake(shake, new List<ShakedAxis>() { magnetShake, plungerShake });
            return;
        }

        /// <summary>
        /// Shake using a frequency and a duration
        /// </summary>
        /// <param name="Frequency">Shake frequency</param>
        /// <param name="Time">duration of shaking <see cref="System.TimeSpan"/></param>
        public void Shake(double RangeTop, double RangeBottom, double Frequency, TimeSpan Time)
        {
            int rangeTopInSteps = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int rangeBottomInSteps = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            var shake = new Shake(Frequency, Time);
            // This overload also hands the step size to each ShakedAxis, which the cycle-count
            // overloads do not.
            var plungerShake = new ShakedAxis((int)AresAxes.PlungerBar, rangeTopInSteps, rangeBottomInSteps, m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            var magnetShake = new ShakedAxis((int)AresAxes.MagnetBar, rangeTopInSteps, rangeBottomInSteps, m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            m_InternalProxy.Motion.Shake(shake, new List<ShakedAxis>() { magnetShake, plungerShake });

            return;
        }

        #region IComponent Members

        /// <summary>
        /// Builds a plunger segment carrying a target, the default speed and acceleration, and the
        /// calibration location. A preset CurrentPosition is attached so the move starts from a
        /// known step count.
        /// </summary>
        private MotionSegmentParameters CreateInitializeSegmentPlungerBar(int locationInSteps, int currentPositionInSteps)
        {
            int plungerBarCalibrationLocation = m_InternalProxy.Properties["PlungerCalibrationLocation"].AsInt;
            int plungerBarSpeed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
            int plungerBarAcceleration = m_InternalProxy.Properties["DefaultPlungerBarAcceleration"].AsInt;

            var segInitializePlunger = new MotionSegmentParameters((int)AresAxes.PlungerBar, locationInSteps, (uint)plungerBarSpeed, (uint)plungerBarAcceleration, plungerBarCalibrationLocation);
            segInitializePlunger.AddAsParameter("SyncDivider", (byte)0x53);
            segInitializePlunger.AddAsParameter("Control", 0x0100);
            // Initialize passes either 0 or 10000 here, depending on which homing path it takes.
            segInitializePlunger.AddAsParameter("CurrentPosition", currentPositionInSteps);
            segInitializePlunger.AddAsParameter("ReferenceErrorMargin", (byte)m_InternalProxy.Properties["DefaultPlungerBarReferenceErrorMargin"].AsInt);
            return segInitializePlunger;
        }

        /// <summary>
        /// Mirrors the plunger builder, using the magnet bar's own calibration, speed, acceleration
        /// and margin properties.
        /// </summary>
        private MotionSegmentParameters CreateInitializeSegmentMagnetBar(int locationInSteps, int currentPositionInSteps)
        {
            int magnetCalibrationLocation = m_InternalProxy.Properties["MagnetCalibrationLocation"].AsInt;
            int magnetBarSpeed = m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt;
            int magnetBarAcceleration = m_InternalProxy.Properties["DefaultMagnetBarAcceleration"].AsInt;

            var segInitializeMagnet = new MotionSegmentParameters((int)AresAxes.MagnetBar, locationInSteps, (uint)magnetBarSpeed, (uint)magnetBarAcceleration, magnetCalibrationLocation);
            segInitializeMagnet.AddAsParameter("SyncDivider", (byte)0x53);
            segInitializeMagnet.AddAsParameter("Control", 0x0100);
            segInitializeMagnet.AddAsParameter("CurrentPosition", currentPositionInSteps);
            segInitializeMagnet.AddAsParameter("ReferenceErrorMargin", (byte)m_InternalProxy.Properties["DefaultMagnetBarReferenceErrorMargin"].AsInt);
            return segInitializeMagnet;
        }

        /// <summary>
        /// The order matters: validate, clear interlocks, apply current levels, choose a path from
        /// the opto bits, run the batch, then restore interlock margins.
        /// </summary>
        public void Initialize()
        {
            m_InternalProxy.Validate();

            // Margins are zeroed before any homing move and are only given real values after
            // MoveMulti returns.
            m_InternalProxy.Interlocks.Set(AresAxes.PlungerBar, 0);
            m_InternalProxy.Interlocks.Set(AresAxes.MagnetBar, 0);

            // Configured current levels are applied first, because the one-sensor path temporarily
            // overrides the plunger's and then restores them with the same call.
            m_InternalProxy.SetCurrentLevelSettings((int)AresAxes.PlungerBar);
            m_InternalProxy.SetCurrentLevelSettings((int)AresAxes.MagnetBar);

            // The opto states are read once. Both bit indexes come from properties, so every
            // branch below tests the same snapshot.
            bool[] optoStates = m_PublicProxy.Diagnostics.OptoInterrupter;

            MotionSegmentParametersList segments = new MotionSegmentParametersList() { IsSequential = true };

            //check opto interrupters
            if (!optoStates[m_InternalProxy.Properties["PlungerStepperOptoInterrupterBit"].AsInt] && !optoStates[m_InternalProxy.Properties["MagnetStepperOptoInterrupterBit"].AsInt])
                {
                    //both opto sensors are not on -> try to home
                    var segInitializePlunger = CreateInitializeSegmentPlungerBar(200, 0);
                    // When both sensors are off, plunger then magnet each start from
                    // CurrentPosition 0 with target 200, and then the home segments follow.
                    segments.Add(segInitializePlunger);

                    var segInitializeMagnet = CreateInitializeSegmentMagnetBar(200, 0);
                    segments.Add(segInitializeMagnet);

                    AddInitializeHomeSegments(segments);
                }
                else if (optoStates[m_InternalProxy.Properties["PlungerStepperOptoInterrupterBit"].AsInt] && optoStates[m_InternalProxy.Properties["MagnetStepperOptoInterrupterBit"].AsInt])
                {
                    //if both sensors are on
                    var segInitializeMagnet = CreateInitializeSegmentMagnetBar(0, 10000);
                    // When both sensors are on, the magnet goes first here, with a preset position
                    // of 10000 and target 0.
                    segments.Add(segInitializeMagnet);

                    var segInitializePlunger = CreateInitializeSegmentPlungerBar(m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt, 10000);
                    segments.Add(segInitializePlunger);
                }
            else
            {
                //only one sensor is on -> move a little bit away with reduced current first
                int plungerBarSpeed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;

                //Set reduced current
                int currentAxis = (int)AresAxes.PlungerBar;
                // Only the plunger axis is changed. Its levels are cleared and replaced by one Run
                // entry built from 0 and twice DefaultPlungerBarSpeed, so a speed of 400 gives
                // 800.
                m_InternalProxy.Motion.CurrentLevelSettings[currentAxis].Clear();
                m_InternalProxy.Motion.CurrentLevelSettings[currentAxis].Assign(
                    Valvabex.Communication.Structures.SetCurrent.Level.Run,
                    0, plungerBarSpeed * 2);

                var segNoHomeRun = CreateInitializeSegmentPlungerBar(0, 10000);
                // These two plunger moves run immediately, outside the batch. The second resets
                // CurrentPosition to 0 with target 200, the same start the both-off path uses.
                m_InternalProxy.Motion.MoveTo(segNoHomeRun);

                var segInitializePlunger = CreateInitializeSegmentPlungerBar(200, 0);
                m_InternalProxy.Motion.MoveTo(segInitializePlunger);

                //End reduced current
                m_InternalProxy.Motion.CurrentLevelSettings[currentAxis].Clear();
                // Clearing and then reapplying the configured settings ends the override before
                // the batched moves run.
                m_InternalProxy.SetCurrentLevelSettings(currentAxis);

                // Only the magnet initialize segment is queued, because the plunger has already
                // made its moves above.
                var segInitializeMagnet = CreateInitializeSegmentMagnetBar(200, 0);
                segments.Add(segInitializeMagnet);

                AddInitializeHomeSegments(segments);
            }

            // One call runs whichever sequential list the branch built.
            m_InternalProxy.Motion.MoveMulti(segments);

            //set reference error margin to reduced underrun position
            int referenceErrorMarginPlungerBar = m_InternalProxy.Properties["PlungerCalibrationLocation"].AsInt - m_InternalProxy.Properties["DefaultPlungerBarReferenceUnderrunPosition"].AsInt;
            int referenceErrorMarginMagnetBar = m_InternalProxy.Properties["MagnetCalibrationLocation"].AsInt - m_InternalProxy.Properties["DefaultMagnetBarReferenceUnderrunPosition"].AsInt;
            m_InternalProxy.Interlocks.Set(AresAxes.PlungerBar, referenceErrorMarginPlungerBar);
            m_InternalProxy.Interlocks.Set(AresAxes.MagnetBar, referenceErrorMarginMagnetBar);

        }

        /// <summary>
        /// Appends the final homing moves. Each presets CurrentPosition to 10000, the magnet goes
        /// to 0, then the plunger goes to its home step count.
        /// </summary>
        private void AddInitializeHomeSegments(MotionSegmentParametersList segments)
        {
            var moveMagnet = new MotionSegmentParameters((int)AresAxes.MagnetBar, 0);
            moveMagnet.AddAsParameter("CurrentPosition", 10000);
            segments.Add(moveMagnet);

            var movePlunger = new MotionSegmentParameters((int)AresAxes.PlungerBar, m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt);
            movePlunger.AddAsParameter("CurrentPosition", 10000);
            segments.Add(movePlunger);
        }

        /// <summary>
        /// The Parameters argument is ignored. The magnet bar sleeps first, then the plunger bar.
        /// </summary>
        public void Sleep(params object[] Parameters)
        {
            m_PublicProxy.MagnetBar.Sleep();
            m_PublicProxy.PlungerBar.Sleep();
        }

        /// <summary>
        /// Shutdown performs no action for this combined component.
        /// </summary>
        public void Shutdown()
        { }

        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        #endregion

        #region IReferenceLoss Members

        public int StepLossThreshold
        {
            get
            {
                // Reports the lower of the two thresholds, so magnet 20 and plunger 30 give 20.
                return Math.Min(m_PublicProxy.MagnetBar.StepLossThreshold, m_PublicProxy.PlungerBar.StepLossThreshold);
            }
            set
            {
                // The setter writes the same value to both bars, which makes the getter return it
                // afterwards.
                m_PublicProxy.MagnetBar.StepLossThreshold = value;
                m_PublicProxy.PlungerBar.StepLossThreshold = value;
            }
        }

        #endregion
    }
}
