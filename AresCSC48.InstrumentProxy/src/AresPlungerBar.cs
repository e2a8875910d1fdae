using System;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Ares
{
  /// <summary>
  /// Plunger bar component
  /// </summary>
  public class AresPlungerBar : AxisMotion, IPlungerBar
  {
    public override Valvabex.Generics.Business.DataAcquisition.PositionMap PositionMap { get { throw new NotSupportedException(); } }

    public void Shake(double frequency, TimeSpan Time, double Delta = 0) { throw new NotSupportedException(); }

    public TimeSpan UtilizationTime { get { throw new NotSupportedException(); } }

    public uint UtilizationCount { get { throw new NotSupportedException(); } }

    #region Constructors
    internal AresPlungerBar(IAres PublicProxy, IAresInternal InternalProxy) : base(PublicProxy)
    {
      // Both proxies are required; a null for either fails here rather than on the first motion
      // command.
      m_PublicProxy = Validations.NotNull(PublicProxy, nameof(PublicProxy));
      m_InternalProxy = Validations.NotNull(InternalProxy, nameof(InternalProxy));
    }
    #endregion ------------------------------------------------------------

    #region IAxisMotion Implementation
    //----------------------------------------------------
    /// <summary>
    /// Moves axis to the home position.
    /// </summary>
    /// <exception cref="AxisMotionException">throw, if movement can't be done</exception>
    public override void MoveToHome()
    {
      // Homing with no speed given always uses the configured default plunger bar speed.
      int speed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
      MoveToHome(speed);
    }
    //----------------------------------------------------
    /// <summary>
    /// Moves axis to the home position with the given speed.
    /// </summary>
    /// <param name="speed">The speed of the movement.</param>
    public void MoveToHome(int speed)
    {
      // The home position is a configured step count, not zero, so homing is an ordinary absolute
      // move and goes through the same magnet bar check.
      int homeLocationInSteps = m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt;
      MoveToStep(homeLocationInSteps, speed);
    }
    //----------------------------------------------------
    /// <summary>
    /// Moves the plunger bar to the pick up location with the default speed.
    /// </summary>
    public void MoveToPickUpLocation()
    {
      int speed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
      MoveToPickUpLocation(speed);
    }
    //----------------------------------------------------
    /// <summary>
    /// Moves the plunger bar to the pick up location with the given speed.
    /// </summary>
    /// <param name="speed">The speed of the movement.</param>
    public void MoveToPickUpLocation(int speed)
    {
      int pickUpLocationInSteps = m_InternalProxy.Properties["PlungerPickUpLocation"].AsInt;
      MoveToStep(pickUpLocationInSteps, speed);
    }
    //----------------------------------------------------
    /// <summary>
    /// Ejects the plungers at the eighth tray well.
    /// </summary>
    public void Eject()
    {
      // The magnet bar goes to 0 first so the collision check in MoveToStep passes for the plunger
      // moves that follow.
      m_PublicProxy.MagnetBar.MoveTo(0d);
      // The plunger is homed before the tray moves so the tray never travels under a lowered bar.
      MoveToHome();
      m_PublicProxy.Tray.MoveToWell(8u);
      MoveToPickUpLocation();
      // The interlock is lifted only while the plunger sits at the pick up location and the tray
      // slides under it.
      m_PublicProxy.Diagnostics.Interlock = false;
      try
      {
        // Index 7 is the eighth well, offset back by the aperture offset.
        MoveTrayToStep(TrayWellLocation(7) - m_InternalProxy.Properties["PlungerApertureOffset"].AsInt);
        MoveToHome();
      }
      finally
      {
        // The interlock is set again once the bar has gone home or the sequence has ended.
        m_PublicProxy.Diagnostics.Interlock = true;
      }
    }
    //----------------------------------------------------
    /// <summary>
    /// Engages the plungers at the given tray well.
    /// </summary>
    /// <param name="Number">The one-based well number (1 to 9).</param>
    /// <exception cref="ArgumentOutOfRangeException">thrown if the well number is out of range</exception>
    public void Engage(uint Number)
    {
      // Wells outside 1 to 9 are refused unless the profiler is exclusive, in which case the index
      // goes straight into the tray location table.
      if ((Number < 1 || Number > 9) && m_InternalProxy.Profiler.IsExclusive == false)
        throw new ArgumentOutOfRangeException("Number");

      m_PublicProxy.MagnetBar.MoveTo(0d);
      MoveToHome();
      // The well number is one-based. For example, well 3 reads index 2, and the tray first stops
      // short of that well by the aperture offset.
      MoveTrayToStep(TrayWellLocation((int)Number - 1) - m_InternalProxy.Properties["PlungerApertureOffset"].AsInt);
      MoveToPickUpLocation();
      m_PublicProxy.Diagnostics.Interlock = false;
      try
      {
        // With the plunger lowered, the tray then moves to the well location plus the engage
        // adjustment. This second tray move is what engages the plungers.
        MoveTrayToStep(TrayWellLocation((int)Number - 1) + m_InternalProxy.Properties["PlungerEngageAdjustment"].AsInt);
        MoveToHome();
      }
      finally
      {
        m_PublicProxy.Diagnostics.Interlock = true;
      }
    }
    //----------------------------------------------------
    /// <summary>
    /// Taps the plunger bar at the tap location.
    /// </summary>
    public void Tap()
    {
      // The tray target is a fixed step count past the eighth well, reduced by the aperture
      // offset.
      int trayOffsetInSteps = 919 - m_InternalProxy.Properties["PlungerApertureOffset"].AsInt;
      m_PublicProxy.MagnetBar.MoveTo(0d);
      MoveToHome();
      MoveTrayToStep(TrayWellLocation(7) + trayOffsetInSteps);
      // A tap is allowed its own step loss threshold for the duration of the move. The plunger bar
      // default is restored after homing.
      StepLossThreshold = m_InternalProxy.Properties["PlungerTapAllowedStepLoss"].AsInt;
      try
      {
        // The custom current is raised to 1023 for the tap move only. Setting it to -1 afterwards
        // drops the custom value.
        m_InternalProxy.Motion.CustomCurrent = 1023;
        try
        {
          MoveToStep(m_InternalProxy.Properties["PlungerTapLocation"].AsInt);
        }
        finally
        {
          m_InternalProxy.Motion.CustomCurrent = -1;
        }
        MoveToHome();
      }
      finally
      {
        StepLossThreshold = m_InternalProxy.Properties["DefaultStepLossThresholdPlungerBar"].AsInt;
      }
    }
    //----------------------------------------------------
    /// <summary>
    /// Taps the cartridges at the given tray well.
    /// </summary>
    /// <param name="well">The one-based well number (1 to 9).</param>
    /// <exception cref="ArgumentOutOfRangeException">thrown if the well number is out of range</exception>
    public void TapCartridges(int well)
    {
      // Same 1 to 9 rule as Engage, lifted when the profiler is exclusive.
      if ((well < 1 || well > 9) && m_InternalProxy.Profiler.IsExclusive == false)
        throw new ArgumentOutOfRangeException("well");

      m_PublicProxy.MagnetBar.MoveTo(0d);
      MoveToHome();
      // Unlike Engage, the tray stops exactly at the well location, with no aperture offset.
      MoveTrayToStep(TrayWellLocation(well - 1));
      // The cartridge tap uses its own step loss allowance and tap depth, then restores the
      // default threshold.
      StepLossThreshold = m_InternalProxy.Properties["PlungerTapCartridgeAllowedStepLoss"].AsInt;
      try
      {
        m_InternalProxy.Motion.CustomCurrent = 1023;
        try
        {
          MoveToStep(m_InternalProxy.Properties["PlungerTapCartridgeSteps"].AsInt);
        }
        finally
        {
          m_InternalProxy.Motion.CustomCurrent = -1;
        }
        MoveToHome();
      }
      finally
      {
        StepLossThreshold = m_InternalProxy.Properties["DefaultStepLossThresholdPlungerBar"].AsInt;
      }
    }
    //----------------------------------------------------
    /// <summary>
    /// Taps the elution tubes at the ninth tray well.
    /// </summary>
    public void TapElutionTubes()
    {
      m_PublicProxy.MagnetBar.MoveTo(0d);
      MoveToHome();
      m_PublicProxy.Tray.MoveToWell(9u);
      // The interlock stays lifted for the whole descent to the ninth well and is set again after
      // homing, or when a move fails.
      m_PublicProxy.Diagnostics.Interlock = false;
      try
      {
        double locationInMm = m_InternalProxy.Properties["PlungerTapElutionTubesLocationMm"].AsDouble;
        // The speed is read as an int and widened to double for the millimetre overload.
        double speed = m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
        MoveTo(locationInMm, speed);
        MoveToHome();
      }
      finally
      {
        m_PublicProxy.Diagnostics.Interlock = true;
      }
    }
    //----------------------------------------------------
    /// <summary>
    /// Returns the tray location of the well with the given zero-based index.
    /// </summary>
    private int TrayWellLocation(int index)
    {
      // The index is zero-based and comes straight from the configured table, so an out-of-range
      // index throws from the array access.
      return m_InternalProxy.Properties["TrayWellLocations"].AsTypeOf<int[]>()[index];
    }
    //----------------------------------------------------
    /// <summary>
    /// Moves the tray axis to the given location with the default tray speed.
    /// </summary>
    private void MoveTrayToStep(int locationInSteps)
    {
      // Axis 3 is the tray. The speed is scaled by the horizontal gain and truncated; for example,
      // 2000 / 2.0 gives 1000, and 1000 / 3.0 gives 333.
      m_InternalProxy.Motion.MoveTo(3, locationInSteps, (int)(m_InternalProxy.Properties["DefaultTraySpeed"].AsInt / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
    }

    #region IAxisMotion Implementation

    //----------------------------------------------------
    /// <summary>
    /// Acceleration setting for this axis.
    /// </summary>
    /// <exception cref="AxisMotionException">throw, if operation can't be done</exception>
    /// <remarks>
    /// Value must be non-negative.
    /// </remarks>
    public override int Acceleration
    {
      get
      {
        // Both read and write go directly to the motion controller; nothing is cached here.
        return m_InternalProxy.Motion.GetAxisInfo(AxisID)["Acceleration"].AsInt;
      }
      set
      {
        m_InternalProxy.Motion.SetAcceleration(AxisID, value);
      }
    }

    //----------------------------------------------------
    /// <summary>
    /// Reference position value for this axis.
    /// </summary>
    /// <exception cref="AxisMotionException">throw, if operation can't be done</exception>
    public override int CalibrationOffset
    {
      get
      {
        return m_InternalProxy.Motion.GetAxisInfo(AxisID)["ReferencePosition"].AsInt;
      }
      set
      {
        // The controller reference point is set first, then the stored calibration property, then
        // the signatures are regenerated so they cover the changed product properties.
        m_InternalProxy.Motion.SetReferencePoint(AxisID, value);
        m_InternalProxy.Product.Properties.Modify("PlungerCalibrationLocation", value);
        AresProperties.GenerateSignatures(m_InternalProxy.Product.Properties, m_InternalProxy.Product.Signatures);
      }
    }

    //----------------------------------------------------
    /// <summary>
    /// Axis specific info
    /// </summary>
    public override AxisParameters Info { get { return m_InternalProxy.Motion.GetAxisInfo(AxisID); } }
    //----------------------------------------------------
    /// <summary>
    /// Step size of the axis in millimeters.
    /// </summary>
    /// <remarks>
    /// Default conversion ratio between user unit and motion controller units
    /// </remarks>
    public override double StepSizeInMm { get { return m_InternalProxy.Properties["StepSizeVerticalInMm"].AsDouble; } }
    //----------------------------------------------------
    public override int DefaultSpeed
    {
      get
      {
        return m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt;
      }
    }
    #endregion ---------

    //----------------------------------------------------

    #region IMotion Implementation
    //----------------------------------------------------
    /// <summary>
    /// Performs component initialization sequence.
    /// </summary>
    /// <remarks>
    /// When component is in error state this method will cause reinitialization.
    /// </remarks>
    public override void Initialize()
    {
      // Set up low current level values for motion controller
      m_InternalProxy.Motion.CurrentLevelSettings[AxisID].Assign(
        SetCurrent.Level.Low_Current,
        0,
        (int)(m_InternalProxy.Properties["LowCurrentSpeedThreshold"].AsInt / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
      // The encoder motion setup runs only when encoders are globally enabled.
      if (AresInstrumentProxyGlobal.EncoderEnableFlag == true)
      {
        // The same global flag selects the current switching branch in MoveToStep and MoveBy.
        SetupMotion(1); 
      }
      // Set default current levels
      m_InternalProxy.SetCurrentLevelSettings(AxisID);
      // initialize home and tray sensors together since they are on the same axis
      m_PublicProxy.PlungerAndMagnetBars.Initialize();
    }
    //----------------------------------------------------
    /// <summary>
    /// Initializes guts of the component.
    /// </summary>
    /// <param name="Parameters">Can be passed as null</param>
    public override void Sleep(params object[] Parameters)
    {
      m_InternalProxy.Motion.Sleep(AxisID);
    }
    //----------------------------------------------------
    /// <summary>
    /// Performs actual shutdown of a component.
    /// </summary>
    public override void Shutdown()
    {
    }
    //----------------------------------------------------
    /// <summary>
    /// Defines component's behavior when some error is detected.
    /// </summary>
    public override ComponentErrorHandling ErrorHandling
    {
      get;
      set;
    }
    //----------------------------------------------------
    /// <summary>
    /// Reports when component has fallen outside permitted range.
    /// </summary>
    /// <remarks>
    /// When component falls out of home range error state will be reported
    /// and state property of the component will be set to Error state.
    /// </remarks>
    public override bool IsHome
    {
      get
      {
        // The bar counts as home up to 20 steps above the configured home location. For example,
        // with home at 100, positions up to 120 report true.
        int position = m_InternalProxy.Properties["PlungerBarHomeLocationInSteps"].AsInt;
        return (Info["CurrentPosition"].AsInt <= position + 20);
      }
    }

    #endregion ---------
    #endregion ------------------------------------------------------------

    #region IMovementAbsolute Implementation
    //----------------------------------------------------
    /// <summary>
    /// Moves the Plunger Bar relative to the axis origin to an absolute
    /// distance.
    /// </summary>
    /// <param name="Location">
    /// The destination location along the axis  (in millimeters).
    /// </param>
    /// <param name="MaxSpeed">The maximum speed of the movement  (in mm/s).</param>
    /// <exception cref="IsNotReadyException">throw, if movement can't be done</exception>
    public override void MoveTo(double Location, double MaxSpeed)
    {
      // calculate the destination location in terms of motor steps
      int locationInSteps = MotionUtils.ConvertToSteps(Location, StepSizeInMm);
      // perform the movement
      MoveToStep(locationInSteps, MaxSpeed);
    }
    public override void MoveTo(double Location)
    {
      MoveTo(Location, m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt);
    }
    //----------------------------------------------------
    /// <summary>
    /// Moves the Plunger Bar to an absolute location in motor steps using
    /// the default speed.
    /// </summary>
    /// <param name="steps">The destination location in steps.</param>
    public void MoveToStep(int steps)
    {
      // The integer default speed is widened to double to match the main overload.
      MoveToStep(steps, m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt);
    }
    //----------------------------------------------------
    /// <summary>
    /// Moves the Plunger Bar to an absolute location in motor steps.
    /// </summary>
    /// <param name="steps">The destination location in steps.</param>
    /// <param name="speed">The maximum speed of the movement  (in mm/s).</param>
    /// <exception cref="System.Exception">Magnet bar is in the way of plunger bar</exception>
    public void MoveToStep(int steps, double speed)
    {
      // Axis 2 is read as the magnet bar position.
      int magnetBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
      // Any target below the magnet bar's current step position is refused, unless the profiler is
      // exclusive.
      if (steps < magnetBarPositionInSteps && m_InternalProxy.Profiler.IsExclusive == false)
        throw new Exception("Magnet bar is in the way of plunger bar");

      if (AresInstrumentProxyGlobal.EncoderEnableFlag == false)
      {
        // The speed is divided by the vertical gain and truncated to an int before it reaches the
        // controller.
        m_InternalProxy.Motion.MoveTo(AxisID, steps, (int)(speed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
      }
      else
      {
        // With encoders enabled, working current is applied for the move.
        SetWorkingCurrent();
        bool? drift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");
        try
        {
          m_InternalProxy.Motion.MoveTo(AxisID, steps, (int)(speed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
        }
        finally
        {
          // Holding current is restored even if the move throws.
          SetHoldingCurrent();
        }
      }
    }
    #endregion ------------------------------------------------------------

    #region IMovementRelative Implementation
    //----------------------------------------------------
    /// <summary>
    /// Moves the lunger Bar relative to the current location along the axis.
    /// </summary>
    /// <param name="Delta">
    /// The distance to travel (in millimeters).  This can be specified as a
    /// positive or negative value.
    /// </param>
    /// <param name="MaxSpeed">The maximum speed of the movement  (in mm/s).</param>
    /// <exception cref="IsNotReadyException">throw, if movement can't be done</exception>
    public override void MoveBy(double Delta, double MaxSpeed)
    {
      int deltaSteps = MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
      int magnetBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
      // The same collision rule as MoveToStep, applied to the current position plus the delta. For
      // example, position 400 with delta -150 gives a target of 250, which is checked against the
      // magnet bar.
      if ((m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt + deltaSteps < magnetBarPositionInSteps) &&
        m_InternalProxy.Profiler.IsExclusive == false)
        throw new Exception("Magnet bar is in the way of plunger bar");

      if (AresInstrumentProxyGlobal.EncoderEnableFlag == false)
      {
        // A negative delta moves the bar to lower step positions.
        m_InternalProxy.Motion.MoveBy(AxisID, deltaSteps, (int)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));        
      }
      else
      {
        SetWorkingCurrent();
        bool? drift = (bool?)(m_proxy as AresInstrumentProxy).GetSessionParameter("IsDrift");
        try
        {
          m_InternalProxy.Motion.MoveBy(AxisID, deltaSteps, (int)(MaxSpeed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
        }
        finally
        {
          SetHoldingCurrent();
        }
      }
    }
    /// <summary>
    /// The default implementation, which moves the Plunger Bar relative to the
    /// current location along the axis using a default speed.
    /// </summary>
    /// <param name="Delta">
    /// The distance to travel (in millimeters).  This can be specified as a
    /// positive or negative value.
    /// </param>
    /// <exception cref="IsNotReadyException">thrown, if movement can't be done</exception>
    public override void MoveBy(double Delta)
    {
      // The integer default speed is widened to double to match the main overload.
      MoveBy(Delta, m_InternalProxy.Properties["DefaultPlungerBarSpeed"].AsInt);
    }
    /// <summary>
    /// Verifies that the magnet bar is  not in the way of the plunger bar.
    /// This method uses the specified plunger position to rule out that
    /// they might collide and throws <c>System.Exception</c> if that happens.
    /// </summary>
    /// <param name="plungerPositionInSteps">The plunger position in steps for which the validation is performed.</param>
    /// <exception cref="System.Exception">Magnet bar is in the way of plunger bar</exception>
    private void VerifyMagnetBarNotInTheAway(int plungerPositionInSteps)
    {
      // In exclusive profiler mode the check is skipped entirely.
      if (m_InternalProxy.Profiler.IsExclusive == false)
      {
        int magnetBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
        // Only the position passed in is checked, so callers must pass the lowest point of the
        // planned travel.
        if (plungerPositionInSteps < magnetBarPositionInSteps)
          throw new Exception("Magnet bar is in the way of plunger bar");
      }
    }
    #endregion ------------------------------------------------------------

    #region IShake Implementation
    //----------------------------------------------------
    /// <summary>
    /// Shakes the axis with amplitude <c>Delta</c> in millimeters.
    /// </summary>
    /// <param name="RangeTop">The amplitude top height in millimeters</param>
    /// <param name="RangeBottom">The amplitude bottom height in millimeters.</param>
    /// <param name="Cycles">The Cycles to shake around the current point.</param>
    /// <param name="Speed">The speed of shaking in mm/sec.</param>
    /// <exception cref="NotOnHomePositionException">thrown if the plunger is not at a home position</exception>
    public void Shake(double RangeTop, double RangeBottom, int Cycles, double Speed)
    {
      // convert inputs to steps
      int topPositionInSteps = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
      // Both limits are converted with the same step size. Only the first argument is checked
      // against the magnet bar.
      int bottomPositionInSteps = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
      // ensure magnet bar is not in the way
      VerifyMagnetBarNotInTheAway(topPositionInSteps);
      // construct sake object 
      Shake shakeDef = new Shake(Cycles, (int)(Speed / m_InternalProxy.Properties["VerticalMotionSpeedGain"].AsDouble));
      // construct mapping between the axis which will be shaken and the magnitude of it
      ShakedAxis shakeAxis = new ShakedAxis(AxisID, topPositionInSteps, bottomPositionInSteps);
      // ready to shake
      Shake(shakeDef, shakeAxis);
    }
    /// <summary>
    /// Moves the Plunger Bar relative to the current location along the axis, <c>Delta</c>
    /// amount of distance, <c>Cycle</c> number of times at each point (+/<c>Delta</c>) using
    /// a speed of <c>Speed</c>.
    /// </summary>
    /// <param name="Delta">
    /// The distance to travel (in millimeters).  This can be specified as a
    /// positive or negative value.
    /// </param>
    /// <param name="Cycles">The Cycles to shake around the current point.</param>
    /// <param name="Speed">The speed of shaking in mm/sec.</param>
    /// <exception cref="NotOnHomePositionException">thrown if the plunger is not at a home position</exception>
    public void Shake(double Delta, int Cycles, double Speed)
    {
      // retrieve motion system description from the motion system
      int magnetBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(2)["CurrentPosition"].AsInt;
      int plungerBarPositionInSteps = m_InternalProxy.Motion.GetAxisInfo(AxisID)["CurrentPosition"].AsInt;
      // The amplitude is symmetric around the current position. For example, position 500 with a
      // delta of 50 steps gives a range of 450 to 550.
      int bottomPositionInSteps = plungerBarPositionInSteps - MotionUtils.ConvertToSteps(Delta, StepSizeInMm);
      int topPositionInSteps = plungerBarPositionInSteps + MotionUtils.ConvertToSteps(Delta, StepSizeInMm);

      // Refused if the lower end would fall below step 0, unless the profiler is exclusive.
      if (bottomPositionInSteps < 0 && m_InternalProxy.Profiler.IsExclusive == false)
        throw new Exception("Shake amplitude will resonate beyond home position");

      // The lower end must not reach below the magnet bar position.
      if (bottomPositionInSteps < magnetBarPositionInSteps && m_InternalProxy.Profiler.IsExclusive == false)
        throw new Exception("Plunger bar is in the way of magnet bar");

      // now end height can be converted back to mm and used further in computations
      Shake(bottomPositionInSteps * StepSizeInMm, topPositionInSteps * StepSizeInMm, Cycles, Speed);
    }
    //----------------------------------------------------
    /// <summary>
    /// Shakes the axis with amplitude <c>Delta</c> in millimeters for specified
    /// frequency and span of time.
    /// </summary>
    /// <param name="RangeTop">The amplitude top height in millimeters</param>
    /// <param name="RangeBottom">The amplitude bottom height in millimeters.</param>
    /// <param name="Frequency">The number of shaking cycles per second.</param>
    /// <param name="Time">The sollicited Time to shake around the current point.</param>
    /// <exception cref="NotOnHomePositionException">thrown if the plunger is not at a home position</exception>
    public void Shake(double RangeTop, double RangeBottom, double Frequency, TimeSpan Time)
    {
      // convert inputs to steps
      int topPositionInSteps = MotionUtils.ConvertToSteps(RangeTop, StepSizeInMm);
      // Like the cycles overload, only the first argument goes through the magnet bar check. This
      // variant also passes the step size to ShakedAxis.
      int bottomPositionInSteps = MotionUtils.ConvertToSteps(RangeBottom, StepSizeInMm);
      // ensure magnet bar is not in the way
      VerifyMagnetBarNotInTheAway(topPositionInSteps);
      // construct sake object
      Shake shakeDef = new Shake(Frequency, Time);
      // construct mapping between the axis which will be shaken and the magnitude of it
      ShakedAxis shakeAxis = new ShakedAxis(AxisID, topPositionInSteps, bottomPositionInSteps, StepSizeInMm);
      // ready to shake
      Shake(shakeDef, shakeAxis);
    }
    //----------------------------------------------------
    /// <summary>
    /// Performs axis(es) shaking.
    /// </summary>
    /// <param name="shakeDef">The parameters defining shaking.</param>
    /// <param name="shakeAxes">The parameters defining axes to be shaken.</param>
    /// <exception cref="NotOnHomePositionException">thrown if the plunger is not at a home position</exception>
    protected void Shake(Shake shakeDef, ShakedAxis shakeAxis)
    {
      // prepare array of axes to be shaken
      System.Collections.Generic.List<Valvabex.Instruments.Parameters.ShakedAxis> axes = new System.Collections.Generic.List<ShakedAxis>();
      // Only this single axis is shaken.
      axes.Add(shakeAxis);
      // combine axes and shaking parameters as one set of parameters
      ShakeParameters shakePars = new ShakeParameters(shakeDef, axes);
      // start shaking
      m_InternalProxy.Motion.Shake(shakePars);
    }
    //----------------------------------------------------
    #endregion ------------------------------------------------------------

    #region IReferenceLoss Members
    //----------------------------------------------------
    /// <summary>
    /// Alowed loss of steps before the component goes to Reference Loss state, 
    /// in steps. 
    /// Read-write.
    /// </summary>
    public int StepLossThreshold
    {
      get;
      set;
    }
    #endregion -------------------------
    #region Unsupported properties, events, and methods
    //----------------------------------------------------
    /// <summary>
    /// Enables control flags to be set by clients.
    /// </summary>
    public override int ControlFlag
    {
      get
      {
        // A fixed value, independent of configuration.
        return 272;
      }
    }
    //--------------------------------------------------
    /// <summary>
    /// Exposes original, factory setting for  reference position.
    /// </summary>
    public override int DefaultReferencePosition
    {
      get
      {
        return m_InternalProxy.Properties["DefaultPlungerBarReferencePosition"].AsInt;
      }
    }
    //--------------------------------------------------
    /// <summary>
    /// Exposes original, factory setting for  acceleration.
    /// </summary>
    public override int DefaultAcceleration
    {
      get
      {
        return m_InternalProxy.Properties["DefaultPlungerBarAcceleration"].AsInt;
      }
    }
    //-------------------------------------------------
    /// <summary>
    /// Exposes the assigned bid in the optimical interrupter of the controller
    /// for use by the clients.
    /// </summary>
    public override int AxisOIBit
    {
      get
      {
        return m_InternalProxy.Properties["PlungerStepperOptoInterrupterBit"].AsInt;
      }
    }
    //-------------------------------------------------
    /// <summary>
    /// Exposes controller backlash setting.
    /// </summary>
    /// <remarks>
    /// Sets backlash correction value which will be applied when motor movement
    /// direction is changed.
    /// </remarks>
    public override int Backlash
    {
      get
      {
        // Backlash is always reported as 0 for this axis.
        return 0;
      }
    }
    #endregion
    //-------------------------------------------------
    /// <summary>
    /// ID of axis in motion controller;
    /// </summary>
    public override int AxisID
    {
      get
      {
        // The plunger bar is motion controller axis 1. Axes 2 and 3 are used above for the magnet
        // bar position and the tray.
        return 1;
      }
    }
    #region Private data
    private IAresInternal m_InternalProxy;
    private IAres m_PublicProxy;
    #endregion ------------------------------------------------------
  }
}
