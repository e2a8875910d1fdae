/*
 * Simulates a motion controller entirely in memory: a dictionary keyed by axis ID holds one
 * MotionParameters entry per axis, and most move, setter and shake calls replace that axis's entry
 * instead of driving hardware. GetAxisInfo reads an entry back as a fixed set of six named values,
 * defaulting to zero, and MoveBy builds on it to compute relative targets. Most methods follow one
 * pattern: Validate the host proxy, write an opening trace to the logger and the event stream,
 * update the dictionary, pass any exception to the Handle extension, and write a closing trace in
 * finally. Moves take no time, because a stored target is reported as the current position.
 */
using System;
using System.Collections.Generic;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Instruments.Parameters;
using Valvabex.Scripting.Trace;
using static Valvabex.Generics.Validations;

namespace Valvabex.Instruments
{
	/// <summary>
	/// This is a motion simulator based upon a memory data store for axis parameters.
	/// </summary>
	public class MotionControllerSimulator: IMotionController
    {
        /// <summary>
        /// Host proxy that supplies the logger, the event context and validation to every method;
        /// it is null after the parameterless constructor, and Validate throws until it is
        /// assigned.
        /// </summary>
        internal InstrumentProxy Proxy;

        /// <summary>
        /// The info dictionary
        /// </summary>
        private Dictionary<int, MotionParameters> AxisInfoDictionary = new Dictionary<int, MotionParameters>();

        /// <summary>
        /// Created once per instance and returned as the same object by CurrentLevelSettings, so
        /// changes one caller makes to it are seen by later callers; nothing else in this class
        /// reads it.
        /// </summary>
        private CurrentLevels m_CurrentLevelSettings = new CurrentLevels();

        /// <summary>
        /// Constructors
        /// </summary>
        public MotionControllerSimulator()
        {
            //For Configurations
        }

        /// <summary>
        /// HostProxy is stored without a null check, so a null argument only surfaces later, when a
        /// method calls Validate.
        /// </summary>
        public MotionControllerSimulator(InstrumentProxy HostProxy)
        {
            Proxy = HostProxy;
        }
        /// <summary>
        /// Abort all operations.
        /// </summary>
        public void Abort()
        {
            // Only validates and traces; the simulator has no pending motion to cancel, so no axis
            // entry changes.
            try
            {
                Validate();
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, "Abort()");
            }
            catch (Exception e)
            {
                // Exceptions go to the Handle extension instead of propagating directly, so
                // whether the caller sees them depends on that handler; the same pattern is used
                // by the other methods.
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, "/Abort()");
            }
        }

        /// <summary>
        /// Return axis specific info 
        /// </summary>
        /// <returns></returns>
        public AxisParameters GetAxisInfo(int Id)
        {
            // Result is created before the try so that the finally trace and the trailing return
            // can use it even when an exception is handled part way through filling it.
            AxisParameters Result = new AxisParameters();
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("GetAxisInfo(): {0}", Id.ToString());
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("GetAxisInfo(): {0}", Id.ToString()));

                // For a known axis, each of the five stored values is copied as an int when
                // present and reported as 0 when missing.
                if (AxisInfoDictionary.ContainsKey(Id))
                {
                    Result.Add(new Parameter { Name = "ID", Value = Id });
                    MotionParameters Info = AxisInfoDictionary[Id];
                    if (Info.ContainsKey("ReferencePosition"))
                    {
                        Result.Add(new Parameter { Name = "ReferencePosition", Value = Info["ReferencePosition"].AsInt });
                    }
                    else
                    {
                        Result.Add(new Parameter { Name = "ReferencePosition", Value = (int)0 });
                    }
                    if (Info.ContainsKey("CurrentPosition"))
                    {
                        Result.Add(new Parameter { Name = "CurrentPosition", Value = Info["CurrentPosition"].AsInt });
                    }
                    else
                    {
                        Result.Add(new Parameter { Name = "CurrentPosition", Value = (int)0 });
                    }
                    if (Info.ContainsKey("Speed"))
                    {
                        Result.Add(new Parameter { Name = "Speed", Value = Info["Speed"].AsInt });
                    }
                    else
                    {
                        Result.Add(new Parameter { Name = "Speed", Value = (int)0 });
                    }
                    if (Info.ContainsKey("Acceleration"))
                    {
                        Result.Add(new Parameter { Name = "Acceleration", Value = Info["Acceleration"].AsInt });
                    }
                    else
                    {
                        Result.Add(new Parameter { Name = "Acceleration", Value = (int)0 });
                    }
                    if (Info.ContainsKey("TargetPosition"))
                    {
                        Result.Add(new Parameter { Name = "TargetPosition", Value = Info["TargetPosition"].AsInt });
                        // A stored target also overwrites the reported current position, so a move
                        // appears finished as soon as it is recorded: stored CurrentPosition 100
                        // with TargetPosition 250 reports CurrentPosition 250.
                        Result.AddOrReplace(new Parameter { Name = "CurrentPosition", Value = Info["TargetPosition"].AsInt });
                    }
                    else
                    {
                        Result.Add(new Parameter { Name = "TargetPosition", Value = (int)0 });
                    }
                }
                else
                {
                    // An axis that was never set gets all six values, with zeros, so callers can
                    // read any of them without checking whether the axis exists.
                    Result.Add(new Parameter { Name = "ID", Value = Id });
                    Result.Add(new Parameter { Name = "ReferencePosition", Value = (int)0 });
                    Result.Add(new Parameter { Name = "CurrentPosition", Value = (int)0 });
                    Result.Add(new Parameter { Name = "Speed", Value = (int)0 });
                    Result.Add(new Parameter { Name = "Acceleration", Value = (int)0 });
                    Result.Add(new Parameter { Name = "TargetPosition", Value = (int)0 });
                }
                // The assembled set is checked by its own Validate before being returned.
                Result.Validate();
                return Result;
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/GetAxisInfo(): {0}={1}", Id.ToString(), Result.ToString());
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/GetAxisInfo(): {0}", Id.ToString()));
            }
            // Reached only when the handler returns instead of rethrowing; Result may then hold
            // fewer than six values.
            return Result;
        }

        public void MoveBy(int Id, int Steps, int Speed)
        {
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("MoveBy(): {0} by {1}", Id, Steps);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("MoveBy(): {0} by {1}", Id, Steps));

                // The new absolute position is the reported current position plus Steps, and that
                // position already reflects any stored target: reported 250 with Steps -50 gives
                // 200. Calling GetAxisInfo validates again and nests its traces inside MoveBy's.
                int MoveTo = this.GetAxisInfo(Id)["CurrentPosition"].AsInt + Steps;

                // The axis entry is replaced as a whole, so acceleration, reference point or
                // threshold values stored earlier for this axis are not kept.
                if (AxisInfoDictionary.ContainsKey(Id))
                {
                    AxisInfoDictionary[Id] = new MotionParameters(MoveTo, Speed);
                }
                else
                {
                    AxisInfoDictionary.Add(Id, new MotionParameters(MoveTo, Speed));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/MoveBy(): {0} by {1}", Id, Steps);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/MoveBy(): {0} by {1}", Id, Steps));
            }
        }

        public void MoveHome(int Id, int Speed)
        {
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("MoveHome(): {0}", Id);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("MoveHome(): {0}", Id));

                // Home is absolute position 0. The call goes through the integer MoveTo, which
                // validates and traces again, so MoveHome's traces enclose those of MoveTo.
                MoveTo(Id, 0, Speed);
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/MoveHome(): {0}", Id);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/MoveHome(): {0}", Id));
            }
        }

        public void MoveMulti(MotionSegmentParametersList MotionSegments)
        {
            try
            {
                Validate();

                Proxy.Logger.Debug("MoveMulti()");
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, "MoveMulti()");
                // Segments are applied in list order and keyed by their ID value, so when two
                // segments name the same axis the later one wins; segments are not validated here,
                // unlike in the single-segment MoveTo.
                foreach (var Segment in MotionSegments)
                {
                    if (AxisInfoDictionary.ContainsKey(Segment["ID"].AsInt))
                    {
                        AxisInfoDictionary[Segment["ID"].AsInt] = new MotionParameters(Segment);
                    }
                    else
                    {
                        AxisInfoDictionary.Add(Segment["ID"].AsInt, new MotionParameters(Segment));
                    }
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.Debug("/MoveMulti()");
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, "/MoveMulti()");
            }
        }

        public void MoveTo(MotionSegmentParameters Motion)
        {
            try
            {
                Validate();
                // The null check and the segment's own validation run before its ID and
                // TargetPosition are read for tracing.
                Validations.NotNull(Motion, "Motion").Validate();

                Proxy.Logger.DebugFormat("MoveTo(): {0} to {1}", Motion["ID"].AsInt, Motion["TargetPosition"].AsInt);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("MoveTo(): {0} to {1}", Motion["ID"].AsInt, Motion["TargetPosition"].AsInt));

                // The whole segment becomes the axis entry and replaces whatever was stored
                // before.
                if (AxisInfoDictionary.ContainsKey(Motion["ID"].AsInt))
                {
                    AxisInfoDictionary[Motion["ID"].AsInt] = new MotionParameters(Motion);
                }
                else
                {
                    AxisInfoDictionary.Add(Motion["ID"].AsInt, new MotionParameters(Motion));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                // When Motion is null the closing trace is skipped, because the handler has
                // already run.
                if (Motion != null)
                {
                    Proxy.Logger.DebugFormat("/MoveTo(): {0} to {1}", Motion["ID"].AsInt, Motion["TargetPosition"].AsInt);
                    Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/MoveTo(): {0} to {1}", Motion["ID"].AsInt, Motion["TargetPosition"].AsInt));
                }
            }
        }

        /// <summary>
        /// Steps is taken as the absolute position to store, not an offset; MoveBy instead adds its
        /// offset to the current position before storing.
        /// </summary>
        public void MoveTo(int Id, int Steps, int Speed)
        {
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("MoveTo(): {0} to {1}", Id, Steps);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("MoveTo(): {0} to {1}", Id, Steps));

                if (AxisInfoDictionary.ContainsKey(Id))
                {
                    AxisInfoDictionary[Id] = new MotionParameters(Steps, Speed);
                }
                else
                {
                    AxisInfoDictionary.Add(Id, new MotionParameters(Steps, Speed));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/MoveTo(): {0} to {1}", Id, Steps);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/MoveTo(): {0} to {1}", Id, Steps));
            }
        }

        /// <summary>
        /// Virtual, so a subclass can override how a move from a given start position is simulated.
        /// </summary>
        public virtual void MoveFromTo(int id, int currentPos, int targetPos, int speed)
        {
            // The message is built once, before the try, so the opening and closing traces carry
            // identical text and the finally block can use it even when an exception is handled.
            string message = $"MoveFromTo(): {id} from {currentPos} to {targetPos}";

            try
            {
                Validate();

                Proxy.Logger.DebugFormat(message);
                Proxy.Context.Events.Debug(this, message);

                if (AxisInfoDictionary.ContainsKey(id))
                {
                    // The start position, the target position and the speed are all stored in a
                    // fresh entry for the axis.
                    AxisInfoDictionary[id] = new MotionParameters(currentPos, targetPos, speed);
                }
                else
                {
                    AxisInfoDictionary.Add(id, new MotionParameters(currentPos, targetPos, speed));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat(message);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, message);
            }
        }

        /// <summary>
        /// Set acceleration of a motor
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="AccelerationValue"></param>
        public void SetAcceleration(int Id, int AccelerationValue)
        {
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("SetAcceleration(): {0}={1}", Id.ToString(), AccelerationValue);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("SetAcceleration(): {0} to {1}", Id.ToString(), AccelerationValue));

                // A fresh entry that has only the new acceleration set replaces the axis entry, so
                // position, speed and reference values stored earlier for this axis are not
                // carried over.
                if (AxisInfoDictionary.ContainsKey(Id))
                {
                    AxisInfoDictionary[Id] = new MotionParameters().SetAcceleration(AccelerationValue);
                }
                else
                {
                    AxisInfoDictionary.Add(Id, new MotionParameters().SetAcceleration(AccelerationValue));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SetAcceleration(): {0}={1}", Id.ToString(), AccelerationValue);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/SetAcceleration(): {0} to {1}", Id.ToString(), AccelerationValue));
            }
        }

        /// <summary>
        /// Set reference point of a motor
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ReferencePointValue"></param>
        public void SetReferencePoint(int Id, int ReferencePointValue)
        {
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("SetReferencePoint(): {0}={1}", Id.ToString(), ReferencePointValue);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("SetReferencePoint(): {0} to {1}", Id.ToString(), ReferencePointValue));

                // The same whole-entry replacement as SetAcceleration applies: only the reference
                // position is set on the new entry.
                if (AxisInfoDictionary.ContainsKey(Id))
                {
                    AxisInfoDictionary[Id] = new MotionParameters().SetReferencePosition(ReferencePointValue);
                }
                else
                {
                    AxisInfoDictionary.Add(Id, new MotionParameters().SetReferencePosition(ReferencePointValue));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SetReferencePoint(): {0}={1}", Id.ToString(), ReferencePointValue);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/SetReferencePoint(): {0} to {1}", Id.ToString(), ReferencePointValue));
            }
        }

        /// <summary>
        /// Set lower bound of a motor. If the simulated motor goes below this value then it is an underrun error
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="UnderrunThresholdValue"></param>
        public void SetUnderrunThreshold(int Id, int UnderrunThresholdValue)
        {
            try
            {
                Validate();

                Proxy.Logger.DebugFormat("SetUnderrunThreshold(): {0}={1}", Id.ToString(), UnderrunThresholdValue);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("SetUnderrunThreshold(): {0} to {1}", Id.ToString(), UnderrunThresholdValue));

                // The threshold is stored in a fresh entry that replaces all earlier values for
                // the axis; no method in this class compares positions against it, so the
                // simulator itself raises no underrun.
                if (AxisInfoDictionary.ContainsKey(Id))
                {
                    AxisInfoDictionary[Id] = new MotionParameters().SetUnderrunThreshold(UnderrunThresholdValue);
                }
                else
                {
                    AxisInfoDictionary.Add(Id, new MotionParameters().SetUnderrunThreshold(UnderrunThresholdValue));
                }
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SetUnderrunThreshold(): {0}={1}", Id.ToString(), UnderrunThresholdValue);
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, String.Format("/SetUnderrunThreshold(): {0} to {1}", Id.ToString(), UnderrunThresholdValue));
            }
        }

        /// <summary>
        /// Orbital shake requests are accepted without changing any axis entry or writing traces.
        /// </summary>
        public void ShakeOrbital(OrbitalShakeParameters OrbitalShkParam)
        {
            // Nothing to do here.  
        }

        public void Shake(ShakeParameters ShakeParams)
        {
            try
            {
                Proxy.Logger.DebugFormat("Shake()");
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, "Shake()");

                // The shake definition and the list of axes to shake are read from the request by
                // name.
                Shake S = ShakeParams["Shake"].AsTypeOf<Shake>();
                List<ShakedAxis> ShakedAxes = ShakeParams["ShakedAxes"].AsTypeOf<List<ShakedAxis>>();

                // Only the two listed shake types change axis state; any other type matches no
                // case and leaves every entry as it was.
                switch (S.Type)
                {
                    case Valvabex.Instruments.Parameters.Shake.ShakeType.ByCyclesAndSpeed:

                        // Each shaken axis gets an entry whose start and target are both its
                        // StartPosition, with the Speed value of the shake definition.
                        foreach (var a in ShakedAxes)
                        {
                            //setup a dict entry for any axes that didn't ever move
                            if (AxisInfoDictionary.ContainsKey(a["ID"].AsInt))
                            {
								//Changing Target Position, so it will "move" faster
                                AxisInfoDictionary[a["ID"].AsInt] = new MotionParameters(a["StartPosition"].AsInt, a["StartPosition"].AsInt, S["Speed"].AsInt);
                            }
                            else
                            {
								//Changing Target Position, so it will "move" faster
                                AxisInfoDictionary.Add(a["ID"].AsInt, new MotionParameters(a["StartPosition"].AsInt, a["StartPosition"].AsInt, S["Speed"].AsInt));
                            }

                        }

                        break; //out of Shake.ShakeType.ByCyclesAndSpeed

                    // Mixing time is converted from the TimeSpan to seconds and multiplied by
                    // Frequency, and the fractional step count is truncated: Frequency 5.0 over
                    // 2.5 seconds gives 12.5, stored as 12 steps.
                    case Valvabex.Instruments.Parameters.Shake.ShakeType.ByFrequencyAndTime:

                        //compute our total mixing time in seconds
                        double TotalMixingTimeSec = S["Time"].AsValueTypeOf<TimeSpan>().TotalMilliseconds / 1000;
                        //how many steps to take at the configured frequency?
                        int NoOfSteps = (int)(S["Frequency"].AsDouble * TotalMixingTimeSec);

                        // Axes are processed in list order, so if one lacks StepCoefficient, the
                        // axes before it have already been updated when the exception is thrown.
                        foreach (var a in ShakedAxes)
                        {
                            //ensure that the axis has a step coefficient
                            if (!a.ContainsKey("StepCoefficient"))
                            {
                                // The exception is caught by the handler below; its message names
                                // the axis ID that lacks the coefficient.
                                throw new System.ArgumentException(string.Format("Axis {0} is missing the 'StepCoefficient' parameter to correctly implement this shake request", a["ID"].AsInt));

                            }

                            //must use a method that is polymorphic, here we need an axis to 
                            //estimate the speed
                            int estimatedSpeed = a.EstimateSpeed(NoOfSteps, TotalMixingTimeSec);

                            //setup a dict entry for any axes that didn't ever move
                            if (AxisInfoDictionary.ContainsKey(a["ID"].AsInt))
                            {
                                //Changing Target Position, so it will "move" faster
                                AxisInfoDictionary[a["ID"].AsInt] = new MotionParameters(a["StartPosition"].AsInt, a["StartPosition"].AsInt, estimatedSpeed);
                            }
                            else
                            {
                                // New axes get an entry of the same shape as existing ones, with
                                // the speed that the axis's EstimateSpeed returns for the computed
                                // step count and mixing time.
                                AxisInfoDictionary.Add(a["ID"].AsInt, new MotionParameters(a["StartPosition"].AsInt, a["StartPosition"].AsInt, estimatedSpeed));
                            }
                        }

                        break; //out of Shake.ShakeType.ByFrequencyAndTime
                } //end switch statement
            }
            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/Shake()");
                Proxy.Context.Events.Debug(TraceContext.Status.Busy, "/Shake()");
            }
        }
        /// <summary>
        /// Always null; the simulator provides no event handler.
        /// </summary>
        public Valvabex.Generics.Business.EventHandler Handler
        {
            get { return null; }
        }

        public Valvabex.Metadata.ExecutionType HandlerExecution
        {
            // A new default ExecutionType is created on each read.
            get { return new Valvabex.Metadata.ExecutionType(); }
        }
        /// <summary>
        /// Throws when no proxy is attached, then defers to the proxy's own validation; most
        /// operational methods here call this before touching the dictionary.
        /// </summary>
        public void Validate()
        {
            if (Proxy == null)
                throw new ArgumentException("Missing active instrument proxy", "Proxy");
            Proxy.Validate();
        }

        /// <summary>
        /// Lifecycle calls are accepted and ignored, because the simulator holds no connection or
        /// hardware state to prepare or release.
        /// </summary>
        public void Initialize()
        {
        }

        public void Sleep(params Object[] Parameters)
        {
        }

        public void Shutdown()
        {
        }
        public CurrentLevels CurrentLevelSettings
        {
            get
            {
                return m_CurrentLevelSettings;
            }
        }

        /// <summary>
        /// Moves to named positions are accepted and ignored, so no axis entry changes.
        /// </summary>
        public void MoveTo(PositionMap positionMap, string PositionID, int Speed = 0)
        {
        }

        /// <summary>
        /// Can be set only from within the assembly; this class never reads it.
        /// </summary>
        public MotionControllerCache CachedChannel { get; internal set; }

        /// <summary>
        /// Encoder settings are accepted and ignored.
        /// </summary>
        public void SetEncoderParameter(int Id, int label, StallReactionLevel stallReactionLevel, DriftReactionLevel driftReactionLevel, int direction)
        {
            //Simulator do nothing
        }

        /// <summary>
        /// Nothing in this class sets this flag to true; it changes only through the public setter
        /// or ClearEncoderError.
        /// </summary>
        public bool IsEncoderError { get; set; }
        public int[] AxisIDs { get; set; }

        /// <summary>
        /// The axisID argument is not used: one flag covers all axes, so clearing it for any axis
        /// clears it for every axis.
        /// </summary>
        public void ClearEncoderError(int axisID)
        {
            IsEncoderError = false;
        }

        public void CorrectEncoderCoordinateWithoutReadingInfo()
        {
            //Simulator do nothing
        }
        public int CustomCurrent { get; set; }

        /// <summary>
        /// Never initialised here, so it stays null until a caller assigns it; CustomCurrent and
        /// AxisIDs are likewise plain stored values with no effect on the simulation.
        /// </summary>
        public Dictionary<int, int> CurrentPerAxis { get; set; }
        public ComponentErrorHandling ErrorHandling { get; set; }
    }
}
