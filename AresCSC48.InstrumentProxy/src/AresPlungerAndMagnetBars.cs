/*
 * Drives the plunger bar (axis 1) and the magnet bar (axis 2) as one vertical unit. Distances in
 * mm are turned into steps by dividing by the StepSizeVerticalInMm property, and speeds are
 * divided by VerticalMotionSpeedGain. The resulting segments or shake parameters go to the
 * internal proxy's Motion object. Initialize reads the opto-interrupter bits from the public
 * proxy's diagnostics to choose a homing sequence; it zeroes both interlocks before the moves and
 * sets them again afterwards. Settings are read from Properties on each call, so the class holds
 * no state beyond its two proxy references.
 */
namespace Valvabex.Instruments.Ares
{
    using System.Collections.Generic;
    
    using Valvabex.Communication.Structures;
    using static Valvabex.Communication.Structures.SetCurrent;
    using Valvabex.Instruments.Parameters;
    using Valvabex.Generics;
    using Valvabex.Generics.Extensions;


    public class AresPlungerAndMagnetBars : AxisMotion , IPlungerAndMagnetBars
    {

        ////////////////////////////////////////////////////////////
        private IAres m_PublicProxy;
        /// <summary>
        /// The public proxy supplies diagnostics and the separate MagnetBar and PlungerBar
        /// components; the internal proxy supplies properties, motion, profiler, interlocks and
        /// current-level setup.
        /// </summary>
        private IAresInternal m_InternalProxy;

        ////////////////////////////////////////////////////////////
        internal AresPlungerAndMagnetBars(IAres PublicProxy, IAresInternal InternalProxy)
            : base(PublicProxy)
        {
            m_PublicProxy = PublicProxy.NotNull("PublicProxy");
            m_InternalProxy = InternalProxy.NotNull("InternalProxy");
        }

        public override void MoveTo(double Location, double MaxSpeed)
        {
            // The cast to int truncates toward zero. For example, 5 mm with a step size of 0.02 mm
            // gives 250 steps. Both bars get this same absolute target.
            int locationInSteps = (int)(Location / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
           
            MotionSegmentParametersList parameters = new MotionSegmentParametersList ();
            // Both axis segments go into a single list marked non-sequential, unlike the
            // sequential list that Initialize builds.
            parameters.IsSequential = false;
            // The speed is MaxSpeed divided by the gain, then cast to uint. For example, 100 with
            // a gain of 2 gives 50.
            MotionSegmentParameters SegmentParametersList1 = new MotionSegmentParameters (1, locationInSteps, (uint)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            MotionSegmentParameters SegmentParametersList2 = new MotionSegmentParameters (2, locationInSteps, (uint)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            parameters.Add(SegmentParametersList1);
            parameters.Add(SegmentParametersList2);
            m_InternalProxy.Motion.MoveMulti(parameters);
        }

        public override void MoveTo(double Location)
        {
            // The magnet-bar default speed, read as an int, serves both bars and is divided by the
            // gain in the two-argument overload.
            MoveTo(Location, m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        public override void MoveBy(double Delta, double MaxSpeed)
        {
            int locationInSteps = (int)(Delta / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            // The move is relative. Each bar's current step position is read and the same step
            // delta is added, so the offset between the bars is kept. For example, with plunger at
            // 1000, magnet at 800 and a 2 mm delta at 0.01 mm per step, the targets are 1200 and
            // 1000.
            int plungerBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;
            int magnetBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
            int plungerBarTargetInSteps = plungerBarPositionInSteps + locationInSteps;
            int magnetBarTargetInSteps = magnetBarPositionInSteps + locationInSteps;     

            MotionSegmentParametersList parameters = new MotionSegmentParametersList();
             parameters.IsSequential = false;
             MotionSegmentParameters SegmentParametersList1 = new MotionSegmentParameters(1, plungerBarTargetInSteps, (uint)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            MotionSegmentParameters SegmentParametersList2 = new MotionSegmentParameters(2, magnetBarTargetInSteps, (uint)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
             parameters.Add(SegmentParametersList1);
            parameters.Add(SegmentParametersList2);
            m_InternalProxy.Motion.MoveMulti(parameters);
        }

        public override void MoveBy(double Delta)
        {
            // Like MoveTo, this uses the magnet-bar default speed for both axes.
            MoveBy(Delta, m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt);
        }

        /// <summary>
        /// Shake uses this value to convert its mm ranges with MotionUtils.ConvertToSteps.
        /// </summary>
        public override double StepSizeInMm => m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble;

        ////////////////////////////////////////////////////////////
        public void Shake(double RangeTop, double RangeBottom, int Cycles, double Speed)
        {
            int rangeTopInSteps = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int rangeBottomInSteps = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
            // Both axes get the same top and bottom step range. The speed is divided by the gain
            // and cast to int here, not uint. The axis list puts the magnet bar before the plunger
            // bar.
            Parameters.Shake shake = new Parameters.Shake(Cycles, (int)(Speed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            ShakedAxis axis2 = new Parameters.ShakedAxis(2, rangeTopInSteps, rangeBottomInSteps);
            ShakedAxis axis1 = new Parameters.ShakedAxis(1, rangeTopInSteps, rangeBottomInSteps);
            List<ShakedAxis> axes = new List<ShakedAxis> { axis2, axis1 };
            m_InternalProxy.Motion.Shake(shake,axes);
        }

        ////////////////////////////////////////////////////////////
        public void Shake(double Delta, int Cycles, double Speed)
        {         
            int magnetBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
            int plungerBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(1)["CurrentPosition"].AsInt;
            // The range is centred on the magnet bar's current position. For example, at 100 steps
            // with a 2 mm delta and 0.01 mm per step, the range is -100 to 300.
            int rangeTopInSteps = magnetBarPositionInSteps - (int)(Delta / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            int rangeBottomInSteps = magnetBarPositionInSteps + (int)(Delta / m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);

            // A negative top would reach past step 0. This is refused unless the profiler is in
            // exclusive mode, in which case the negative value is passed on unchanged.
            if (rangeTopInSteps < 0 && !m_InternalProxy.Profiler.IsExclusive)
            {
                throw new System.Exception("Shake amplitude will resonate beyond home position");
            }

            // The step values are passed straight to the motion layer for both axes.
            Parameters.Shake shake = new Parameters.Shake(Cycles, (int)(Speed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
            List<ShakedAxis> axes = new List<ShakedAxis> { new Parameters.ShakedAxis(2, rangeTopInSteps, rangeBottomInSteps), new Parameters.ShakedAxis(1, rangeTopInSteps, rangeBottomInSteps) };
            m_InternalProxy.Motion.Shake(shake, axes);
        }
        public void Shake(double frequency, System.TimeSpan Time, double Delta=0.0)
        {
            throw new System.NotImplementedException();
        }
        public void Shake(double RangeTop, double RangeBottom, double Frequency, System.TimeSpan Time)
        {
            int rangeTopInSteps = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
            int rangeBottomInSteps = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);

            // This overload is driven by frequency and duration, not by cycle count and speed.
            // Each ShakedAxis also receives the step size.
            Parameters.Shake shake = new Parameters.Shake(Frequency, Time);
            ShakedAxis magnetBarAxis = new Parameters.ShakedAxis(2, rangeTopInSteps, rangeBottomInSteps, m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            ShakedAxis plungerBarAxis = new Parameters.ShakedAxis(1, rangeTopInSteps, rangeBottomInSteps, m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble);
            
            List<ShakedAxis> axes = new List<ShakedAxis> { magnetBarAxis, plungerBarAxis };
            m_InternalProxy.Motion.Shake(shake, axes);
        }

        ////////////////////////////////////////////////////////////
        public System.TimeSpan UtilizationTime => throw new System.NotImplementedException();

        public uint UtilizationCount => throw new System.NotImplementedException();

        
        /// <summary>
        /// Builds an axis-1 segment that declares its own starting position, so Initialize can
        /// state where the bar is taken to be before the move. The speed is the default plunger
        /// speed divided by the gain. The Control value equals ControlFlag. The error margin is
        /// cast to byte, so only its low 8 bits are kept.
        /// </summary>
        MotionSegmentParameters CreateInitializeSegmentPlungerBar(int locationInSteps, int currentPositionInSteps)
        {
            int calibLocation = m_InternalProxy.Properties["PlungerCalibrationLocation"].AsInt;
            int defaultSpeed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
            int defaultAcceleration = m_InternalProxy.Properties["DefaultPlungerBarAcceleration"].AsInt;

            MotionSegmentParameters seg = new MotionSegmentParameters (1, locationInSteps, (uint)(defaultSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble), (uint)defaultAcceleration, calibLocation);
            seg.AddAsParameter("SyncDivider", (byte)83);
            seg.AddAsParameter("Control", 272);
            seg.AddAsParameter("CurrentPosition", currentPositionInSteps);
            seg.AddAsParameter("ReferenceErrorMargin", (byte)m_InternalProxy.Properties["DefaultPlungerBarReferenceErrorMargin"].AsInt);
            return seg;
        }
        
        /// <summary>
        /// Mirror of the plunger builder for axis 2, using the magnet-bar calibration location,
        /// speed, acceleration and error-margin properties.
        /// </summary>
        MotionSegmentParameters CreateInitializeSegmentMagnetBar(int locationInSteps, int currentPositionInSteps)
        {
            int calibLocation = m_InternalProxy.Properties["MagnetCalibrationLocation"].AsInt;
            int defaultSpeed = m_InternalProxy.Properties["DefaultMagnetBarSpeed"].AsInt;
            int defaultAcceleration = m_InternalProxy.Properties["DefaultMagnetBarAcceleration"].AsInt;
            
            MotionSegmentParameters seg = new MotionSegmentParameters (2, locationInSteps, (uint)(defaultSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble), (uint)defaultAcceleration, calibLocation);
            seg.AddAsParameter("SyncDivider", (byte)83);
            seg.AddAsParameter("Control", 272);
            seg.AddAsParameter("CurrentPosition", currentPositionInSteps);
            seg.AddAsParameter("ReferenceErrorMargin", (byte)m_InternalProxy.Properties["DefaultMagnetBarReferenceErrorMargin"].AsInt);
            return seg;
        }

        /// <summary>
        /// The order matters: validate, zero both interlocks, apply current levels, set up the
        /// encoder if enabled, read the sensors, run the homing moves, and set the interlocks last.
        /// Interlocks are only set again after MoveMulti returns.
        /// </summary>
        public override void Initialize()
        {
            // validate the internal proxy
            m_InternalProxy.Validate();

            // turn OFF the plunger and magnet interlock
            m_InternalProxy.Interlocks.Set(AresAxes.PlungerBar, 0);
            m_InternalProxy.Interlocks.Set(AresAxes.MagnetBar, 0);

            // Update the current settings for plunger (1) and magnet (2)
            m_InternalProxy.SetCurrentLevelSettings(1);
            m_InternalProxy.SetCurrentLevelSettings(2);

            if (AresInstrumentProxyGlobal.EncoderEnableFlag)
            {
                // Reset motion to initial state
                SetupMotion(1);
            }

            // Which bits to read is given by the PlungerStepperOptoInterrupterBit and
            // MagnetStepperOptoInterrupterBit properties.
            bool[] OI = m_PublicProxy.Diagnostics.OptoInterrupter;

            MotionSegmentParametersList segments = new MotionSegmentParametersList () { IsSequential = true };

            // This condition holds whenever the plunger bit is false, whatever the magnet bit is.
            // The magnet bar is first moved on its own, outside the list. After that the queue
            // holds plunger 400, magnet 300 and the two home segments, four segments in all.
            if ((OI[m_InternalProxy.Properties["PlungerStepperOptoInterrupterBit"].AsInt] == false && OI[m_InternalProxy.Properties["MagnetStepperOptoInterrupterBit"].AsInt] == false) || (OI[m_InternalProxy.Properties["PlungerStepperOptoInterrupterBit"].AsInt] == false && OI[m_InternalProxy.Properties["MagnetStepperOptoInterrupterBit"].AsInt] == true))
            {
                //(0 0) case
                MotionSegmentParameters SegmentParametersList0 = CreateInitializeSegmentMagnetBar(0, 0);
                m_InternalProxy.Motion.MoveTo(SegmentParametersList0);//Move to 0th position

                MotionSegmentParameters SegmentParametersList1 = CreateInitializeSegmentPlungerBar(400, 0);//Create segment to move to 400 plunger
                segments.Add(SegmentParametersList1);//Adding to list to move to 400 plunger

                MotionSegmentParameters SegmentParametersList2 = CreateInitializeSegmentMagnetBar(300, 0);//Create segment to move to 300 magnet
                segments.Add(SegmentParametersList2);//Adding to list to move to 300 magnet

                AddInitializeHomeSegments(segments);
            }
            else if (OI[m_InternalProxy.Properties["PlungerStepperOptoInterrupterBit"].AsInt] == true && OI[m_InternalProxy.Properties["MagnetStepperOptoInterrupterBit"].AsInt] == true)
            {
                // (1 1) case
                MotionSegmentParameters SegmentParametersList0 = CreateInitializeSegmentMagnetBar(0, 10000);//Create segment to move to 0th magnet position
                segments.Add(SegmentParametersList0);//Adding to list to move to 0th magnet position
                MotionSegmentParameters SegmentParametersList1 = CreateInitializeSegmentPlungerBar(m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt, 10000);
                segments.Add(SegmentParametersList1);
            }
            else
            {
                // (1 0)//Default settings
                int CurrentPlungerSpeed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;

                // Plunger bit true and magnet bit false. The plunger's current-level entry is
                // replaced with a Run level at twice the default plunger speed, divided by the
                // gain, for the two immediate plunger moves.
                int plungerLevel = 1;
                m_InternalProxy.Motion.CurrentLevelSettings[plungerLevel].Clear();
                m_InternalProxy.Motion.CurrentLevelSettings[plungerLevel].Assign(Level.Run, 0, (int)(CurrentPlungerSpeed * 2 / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));

                //Case when only plunger bar sensor is unhomed
                MotionSegmentParameters SegmentParametersList0 = CreateInitializeSegmentPlungerBar(0, 10000);//Create segment to go 10mm away from plunger home
                m_InternalProxy.Motion.MoveTo(SegmentParametersList0);
                MotionSegmentParameters SegmentParametersList1 = CreateInitializeSegmentPlungerBar(200, 0);//Create segment to move to 200th plunger
                m_InternalProxy.Motion.MoveTo(SegmentParametersList1);

                // The normal plunger settings are restored before anything is queued, so the
                // sequential moves run with the standard current levels.
                m_InternalProxy.Motion.CurrentLevelSettings[plungerLevel].Clear();
                m_InternalProxy.SetCurrentLevelSettings(plungerLevel);
                MotionSegmentParameters SegmentParametersList2 = CreateInitializeSegmentMagnetBar(200, 0);//Create segment to move to 200th magnet
                segments.Add(SegmentParametersList2);//Adding to list to move to 200th magnet position

                //Adding settings to move magnet and plunger to home
                AddInitializeHomeSegments(segments);
            }

            // One sequential call runs the queued segments, three of them in the last branch.
            m_InternalProxy.Motion.MoveMulti(segments);

            // Each interlock position is the calibration location minus the reference underrun.
            // For example, a calibration of 50 and an underrun of 10 give 40.
            int plungerReferenceAssertLocation = m_InternalProxy.Properties["PlungerCalibrationLocation"].AsInt - m_InternalProxy.Properties["DefaultPlungerBarReferenceUnderrunPosition"].AsInt;
            int magnetReferenceAssertLocation = m_InternalProxy.Properties["MagnetCalibrationLocation"].AsInt - m_InternalProxy.Properties["DefaultMagnetBarReferenceUnderrunPosition"].AsInt;
           
            m_InternalProxy.Interlocks.Set(AresAxes.PlungerBar, plungerReferenceAssertLocation); //restore the interlocks
            m_InternalProxy.Interlocks.Set(AresAxes.MagnetBar, magnetReferenceAssertLocation); //restore the interlocks
        }

        /// <summary>
        /// Setup axis for motion
        /// </summary>
        /// <param name="direction"></param>
        public override void SetupMotion(int direction)
        {
            // The same setup command goes to axis 1 and axis 2. It uses the magnet-bar default
            // reference position, speed and acceleration, the plunger control bit and zero
            // backlash. It is sent through the inherited m_proxy's communication channel.
            MotionSetupCommand mtp = new MotionSetupCommand
            {
                Axis = 1,
                ReferencePosition = DefaultReferencePosition,
                Speed = DefaultSpeed,
                Acceleration = DefaultAcceleration,
                SyncDivider = 83,
                Control = ControlFlag,
                Backlash = Backlash,
            };
            m_proxy.Context.CommunicationChannel.SendCommand(mtp);
            // Encoder parameters follow each setup command. The axes get 10 and 20 respectively,
            // and both use the caller's direction.
            m_proxy.Motion.SetEncoderParameter (1, 10, Valvabex.Instruments.StallReactionLevel.SREncoderDefinitive, Valvabex.Instruments.DriftReactionLevel.DREncoderDefinitive, direction);

            MotionSetupCommand mtp1 = new MotionSetupCommand
            {
                Axis = 2,
                ReferencePosition = DefaultReferencePosition,
                Speed = DefaultSpeed,
                Acceleration = DefaultAcceleration,
                SyncDivider = 83,
                Control = ControlFlag,
                Backlash = Backlash,
            };
            m_proxy.Context.CommunicationChannel.SendCommand(mtp1);
            m_proxy.Motion.SetEncoderParameter (2, 20, Valvabex.Instruments.StallReactionLevel.SREncoderDefinitive, Valvabex.Instruments.DriftReactionLevel.DREncoderDefinitive, direction);
        }

        /// <summary>
        /// Appends the magnet move to 0 and then the plunger move to its home location. Each
        /// declares a current position of 10000 and is built from only the axis and the target.
        /// </summary>
        private void AddInitializeHomeSegments(MotionSegmentParametersList segments)
        {
            MotionSegmentParameters magnetBarHomeParams = new MotionSegmentParameters(2, 0);
            magnetBarHomeParams.AddAsParameter("CurrentPosition", 10000);
            segments.Add(magnetBarHomeParams);
            
            MotionSegmentParameters plungerBarHomeParams = new MotionSegmentParameters (1, m_InternalProxy.Properties ["PlungerBarHomeLocationInSteps"].AsInt);
            plungerBarHomeParams.AddAsParameter("CurrentPosition", 10000);
            segments.Add(plungerBarHomeParams);
        }

        public override void Sleep(params object[] Parameters)
        {
        }

        public override void Shutdown()
        {
        }

        public override ComponentErrorHandling ErrorHandling{get; set; }

        /// <summary>
        /// Reading returns the smaller of the two bars' thresholds, so magnet 5 and plunger 8 read
        /// as 5. Writing stores the same value on both.
        /// </summary>
        public int StepLossThreshold
        {
            get
            {
                return System.Math.Min (m_PublicProxy.MagnetBar.StepLossThreshold, m_PublicProxy.PlungerBar.StepLossThreshold);
            }
            set
            {
                m_PublicProxy.MagnetBar.StepLossThreshold = value;
                m_PublicProxy.PlungerBar.StepLossThreshold = value;
            }
        }
       

        public override int AxisID { get{ throw new System.NotImplementedException(); } }

        /// <summary>
        /// The plunger and magnet control-bit constants hold the same value, so this is right for
        /// both axes.
        /// </summary>
        public override int ControlFlag { get{ return AresInstrumentProxyConstants.AxisPlungerBarControlBit; } }

        /// <summary>
        /// The reference position, acceleration and speed overrides all come from the magnet-bar
        /// properties and apply to both axes in SetupMotion.
        /// </summary>
        public override int DefaultReferencePosition { get{ return m_InternalProxy.Properties ["DefaultMagnetBarReferencePosition"].AsInt; } }

        public override int DefaultAcceleration { get{ return m_InternalProxy.Properties ["DefaultMagnetBarAcceleration"].AsInt; } }

        public override int AxisOIBit { get { throw new System.NotImplementedException(); } }

        public override int DefaultSpeed { get { return  m_InternalProxy.Properties ["DefaultMagnetBarSpeed"].AsInt; } }

        public override int Backlash { get { return 0; } }

        public override  Generics.Business.DataAcquisition.PositionMap PositionMap { get { throw new System.NotImplementedException (); } }
       
    }
}
