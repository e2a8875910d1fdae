/*
 * Drives an instrument's motion axes by building command objects and sending them over the proxy's
 * communication channel, waiting for each to complete. Each public operation validates the proxy
 * and logs entry and exit to both the logger and the event stream. It passes any exception to
 * ex.Handle, usually with the axis ID attached. Move and shake calls hold a CurrentLevelControl in
 * a using block around the send, so it is disposed once the send finishes or fails. When a move
 * fails with a firmware stall or drift, IsEncoderError is set, and the finally block waits and
 * re-synchronises the encoder coordinates of every axis in AxisIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Exceptions;
using Valvabex.Scripting;

using Valvabex.Communication;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
  using Communication = Valvabex.Communication.Structures;

  /// <summary>
  /// Per-instance state is shared by all moves: CustomCurrent and CurrentPerAxis go into every
  /// CurrentLevelControl, and IsEncoderError links a failing move's catch block to its finally
  /// block.
  /// </summary>
  public class MotionController : EventSub, IMotionController
  {
    #region internals
    /// <summary>
    /// Created once in the constructor and exposed read-only through CurrentLevelSettings; the
    /// single-axis moves index it by axis ID.
    /// </summary>
    private CurrentLevels m_CurrentLevelSettings;
    /// <summary>
    /// Sets only defaults; Proxy and CachedChannel stay null here, so Validate throws until the
    /// proxy-taking constructor has been used.
    /// </summary>
    internal MotionController()
    {
      this.m_CurrentLevelSettings = new CurrentLevels();
      // -1 is the starting value handed to every CurrentLevelControl until a caller assigns
      // CustomCurrent.
      CustomCurrent = -1;
      ErrorHandling = ComponentErrorHandling.Default;
      CurrentPerAxis = new Dictionary<int, int>();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the defaults exist before the proxy is stored.
    /// The cache wraps the same CommunicationChannel that several methods also use directly.
    /// </summary>
    internal MotionController( InstrumentProxy HostProxy ) : this()
    {
      Proxy = HostProxy.NotNull( "Proxy" );
      CachedChannel = new MotionControllerCache( HostProxy.Context.CommunicationChannel );
    }

    internal InstrumentProxy Proxy;
    #endregion
    /// <summary>
    /// Not read by this class except to pass through, unchanged, to each CurrentLevelControl.
    /// </summary>
    public int CustomCurrent { get; set; }
    public Dictionary<int, int> CurrentPerAxis { get; set; }

    /// <summary>
    /// Set in a move's catch block when FirmwareError reports stall or drift, and reset at the end
    /// of ClearEncoderError.
    /// </summary>
    public bool IsEncoderError { get; set; }

    #region IMotionController Members
    /// <summary>
    /// Must be assigned before any encoder correction runs, since both correction methods check it
    /// with NotNull and iterate it.
    /// </summary>
    public int[] AxisIDs { get; set; }

    public MotionControllerCache CachedChannel { get; internal set; }

    /// <summary>
    /// Sends a query for one axis, then drains the MotionAxisInfo result queue under its lock.
    /// Values for this axis are merged into the result, and entries for other axes are put back for
    /// their own callers. If ex.Handle returns without throwing, the caller gets whatever was
    /// filled so far, possibly only the ID.
    /// </summary>
    public virtual AxisParameters GetAxisInfo( int Id )
    {
      AxisParameters result = new AxisParameters();
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "GetAxisInfo(): {0}", Id.ToString() );
        Proxy.Context.Events.Debug( this, string.Format( "GetAxisInfo(): {0}", Id.ToString() ) );

        // The query text is the axis ID between fixed text, for example Id 3 gives "mA3HCBFI".
        Communication.Operation oc = new Communication.Operation
        {
          sq0 = "mA" + Id + "HCBFI",
          go = 1
        };
        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( oc );
        // The lock is taken after the send completes, so the replies to this query should already
        // be queued when draining starts.
        var resultBuffer = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType( Communication.ResultBufferParserType.MotionAxisInfo );
        try
        {

        result.Add( new Parameter { Name = "ID", Value = Id } );
        Communication.ResultBufferMotionAxisInfoParser resultItem;
        List<String> foundItems = new List<string>();
        List<String> foundItemsNOT = new List<string>();
        // The as-cast makes the loop stop at the first item that is null or not a
        // ResultBufferMotionAxisInfoParser.
        while ( ( resultItem = resultBuffer.Dequeue() as Communication.ResultBufferMotionAxisInfoParser ) != null )
        {
          if ( resultItem.AxisID == Id )
          {
            foundItems.Add( resultItem.Value );
          }
          else
          {
            // Entries for other axes are kept as their raw ToParse text. For example, when
            // querying axis 2, an entry for axis 1 is re-added at the next step instead of being
            // dropped.
            foundItemsNOT.Add( resultItem.ToParse );
          }
        }
        // Re-added while the lock is still held, so no other reader sees the queue without them.
        resultBuffer.Add( foundItemsNOT );
        result.Merge( foundItems );
        }
        finally
        {
          // Unlock runs in finally, so an exception after GetAndLockQueueByType still releases
          // the queue.
          resultBuffer.Unlock();
        }
        // Runs only on the success path; the return after the catch is reached only when ex.Handle
        // does not rethrow.
        result.Validate();
        return result;
      }
      catch ( Exception ex )
      {
        // Tags the exception with the axis so the handler can report which axis failed.
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        // Logs the result's string form, which may be partial if an exception occurred.
        Proxy.Logger.DebugFormat( "/GetAxisInfo(): {0}={1}", Id.ToString(), result );
        Proxy.Context.Events.Debug( this, string.Format( "/GetAxisInfo(): {0}", Id.ToString() ) );
      }
      return result;
    }

    /// <summary>
    /// The three setters build a Motion with false as the third argument, while every move method
    /// passes true.
    /// </summary>
    public virtual void SetAcceleration( int Id, int AccelerationValue )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "SetAcceleration(): {0}={1}", Id.ToString(), AccelerationValue );
        Proxy.Context.Events.Debug( this, string.Format( "SetAcceleration(): {0} to {1}", Id.ToString(), AccelerationValue ) );
        var motion = new Communication.Motion(
          new Communication.MotionParameters().SetAcceleration( AccelerationValue ),
          Id,
          false );

        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( motion );
      }
      catch ( Exception ex )
      {
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/SetAcceleration(): {0}={1}", Id.ToString(), AccelerationValue );
        Proxy.Context.Events.Debug( this, string.Format( "/SetAcceleration(): {0} to {1}", Id.ToString(), AccelerationValue ) );
      }
    }

    /// <summary>
    /// Same send-and-wait pattern as SetAcceleration, carrying a reference position instead.
    /// </summary>
    public virtual void SetReferencePoint( int Id, int ReferencePointValue )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "SetReferencePoint(): {0}={1}", Id.ToString(), ReferencePointValue );
        Proxy.Context.Events.Debug( this, string.Format( "SetReferencePoint(): {0} to {1}", Id.ToString(), ReferencePointValue ) );

        Valvabex.Communication.Structures.Motion motion = new Communication.Motion(
          new Communication.MotionParameters().SetReferencePosition( ReferencePointValue ),
          Id,
          false );
        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( motion );
      }
      catch ( Exception ex )
      {
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/SetReferencePoint(): {0}={1}", Id.ToString(), ReferencePointValue );
        Proxy.Context.Events.Debug( this, string.Format( "/SetReferencePoint(): {0} to {1}", Id.ToString(), ReferencePointValue ) );
      }
    }

    /// <summary>
    /// Same pattern again, carrying the underrun threshold value.
    /// </summary>
    public virtual void SetUnderrunThreshold( int Id, int UnderrunThresholdValue )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "SetUnderrunThreshold(): {0}={1}", Id.ToString(), UnderrunThresholdValue );
        Proxy.Context.Events.Debug( this, string.Format( "SetUnderrunThreshold(): {0} to {1}", Id.ToString(), UnderrunThresholdValue ) );

        Valvabex.Communication.Structures.Motion motion = new Communication.Motion(
          new Communication.MotionParameters().SetUnderrunThreshold( UnderrunThresholdValue ),
          Id,
          false );
        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( motion );
      }
      catch ( Exception ex )
      {
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/SetUnderrunThreshold(): {0}={1}", Id.ToString(), UnderrunThresholdValue );
        Proxy.Context.Events.Debug( this, string.Format( "/SetUnderrunThreshold(): {0} to {1}", Id.ToString(), UnderrunThresholdValue ) );
      }
    }

    /// <summary>
    /// Moves several segments in one operation. The current level comes from ResolveMulti over all
    /// segments, and no single axis ID is attached to errors.
    /// </summary>
    public virtual void MoveMulti( Parameters.MotionSegmentParametersList MotionSegments )
    {
      try
      {
        Validate();

        Proxy.Logger.Debug( "MoveMulti()" );
        Proxy.Context.Events.Debug( this, "MoveMulti()" );

        /* Determine the current level for the move multi  */
        Communication.SetCurrent.Level currentLevel = Communication.SetCurrent.Level.Unchanged;
        CurrentLevelPresetsAuto presetName = null;
        // Reads the settings through Proxy.Motion, not through this instance's
        // m_CurrentLevelSettings field; the initial values above are overwritten by the out
        // parameters.
        Proxy.Motion.CurrentLevelSettings.ResolveMulti(
            MotionSegments, out presetName, out currentLevel );
        // Disposal happens after SendAndWaitForCompletion returns or throws.
        using ( var CurrentLevelControl = new CurrentLevelControl( CachedChannel, presetName,
        currentLevel, Communication.SetCurrent.Level.Unchanged, CustomCurrent, CurrentPerAxis ) )
        {
          Valvabex.Communication.Structures.Operation oc = new Communication.Operation
          {
            sq0 = MotionSegments.ToString(),
            go = 1
          };
          // Sent through the cache keyed by MotionSegments, matching the Flush( MotionSegments )
          // call in finally.
          CachedChannel.SendAndWaitForCompletion( MotionSegments, oc );
        }
      }
      catch ( Exception ex )
      {
        // Any exception is wrapped; only a stall or drift sets the flag, and other failures go
        // straight to ex.Handle.
        var firmExc = new FirmwareError( ex );
        if ( firmExc.IsStallOrDrift == true )
        {
          IsEncoderError = true;
        }
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.Debug( "/MoveMulti()" );
        Proxy.Context.Events.Debug( this, "/MoveMulti()" );
        // The flush comes before ClearEncoderError, whose position reads then go out after the
        // cached state for these segments is cleared.
        CachedChannel.Flush( MotionSegments );
        if ( IsEncoderError )
        {
          ClearEncoderError();
        }
      }
    }

    /// <summary>
    /// Relative move: reads the current position, adds Steps, and sends an absolute target. For
    /// example, position 1200 and Steps -200 give a target of 1000.
    /// </summary>
    public virtual void MoveBy( int Id, int Steps, int Speed = 0 )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "MoveBy(): {0} by {1}", Id, Steps );
        Proxy.Context.Events.Debug( this, string.Format( "MoveBy(): {0} by {1}", Id, Steps ) );

        // This is an extra round trip to the device before every relative move, and it relies on
        // GetAxisInfo returning a "CurrentPosition" entry.
        int currentLoc = GetAxisInfo( Id )["CurrentPosition"].AsInt;
        int newPos = currentLoc + Steps;

        // This overload receives both the cache and the raw channel plus Speed; the move itself
        // goes over the raw channel.
        using ( var CurrentLevelControl = new CurrentLevelControl( CachedChannel, Proxy.Context.CommunicationChannel,
        CurrentLevelSettings[Id], Speed, Communication.SetCurrent.Level.Unchanged, CustomCurrent, CurrentPerAxis ) )
        {
          Communication.Motion mt = new Communication.Motion( new Communication.MotionParameters( newPos, Speed ),
          Id, true );
          Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( mt );
        }
      }
      catch ( Exception ex )
      {
        var firmExc = new FirmwareError( ex );
        if ( firmExc.IsStallOrDrift == true )
        {
          IsEncoderError = true;
        }
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/MoveBy(): {0} by {1}", Id, Steps );
        Proxy.Context.Events.Debug( this, string.Format( "/MoveBy(): {0} by {1}", Id, Steps ) );
        // The cache is flushed for this axis on every exit, even though the move bypassed the
        // cache.
        CachedChannel.Flush( Id );
        if ( IsEncoderError )
        {
          ClearEncoderError();
        }
      }
    }

    /// <summary>
    /// Takes the axis ID from the segment's "ID" entry and uses speed 0 when it has no "Speed" key.
    /// Its finally block logs and clears any encoder error, but flushes nothing.
    /// </summary>
    public virtual void MoveTo( Parameters.MotionSegmentParameters Motion )
    {
      try
      {
        Validate();
        // The segment is checked for null and validated before its "ID" entry is indexed below.
        Motion.NotNull( "Motion" ).Validate();
        Proxy.Logger.DebugFormat( "MoveTo(): {0}", Motion );
        Proxy.Context.Events.Debug( this, string.Format( "MoveTo(): {0}", Motion ) );

        using ( var CurrentLevelControl = new CurrentLevelControl( CachedChannel, CurrentLevelSettings[Motion["ID"].AsInt],
        (Motion.ContainsKey( "Speed" ) ? Motion["Speed"].AsInt : 0), Communication.SetCurrent.Level.Unchanged, CustomCurrent, CurrentPerAxis ) )
        {
          Communication.Motion mt = new Communication.Motion( new Communication.MotionParameters( Motion ),
          Motion["ID"].AsInt, true );
          // Sent through the cache keyed by the segment object itself.
          CachedChannel.SendAndWaitForCompletion( Motion, mt );
        }
      }
      catch ( Exception ex )
      {
        var firmExc = new FirmwareError( ex );
        if ( firmExc.IsStallOrDrift == true )
        {
          IsEncoderError = true;
        }
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/MoveTo(): {0}", Motion );
        Proxy.Context.Events.Debug( this, string.Format( "/MoveTo(): {0}", Motion ) );
        if ( IsEncoderError )
        {
          ClearEncoderError();
        }
      }
    }

    /// <summary>
    /// Builds the log message once before the try block and reuses it with a "/" prefix on exit.
    /// For example, id 1 from 100 to 500 logs "MoveFromTo(): 1 from 100 to 500".
    /// </summary>
    public virtual void MoveFromTo( int id, int currentPos, int targetPos, int speed )
    {
      var message = string.Format( "MoveFromTo(): {0} from {1} to {2}", id, currentPos, targetPos );
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( message );
        Proxy.Context.Events.Debug( this, message );

        using ( var CurrentLevelControl = new CurrentLevelControl( CachedChannel, Proxy.Context.CommunicationChannel,
        CurrentLevelSettings[id], speed, Communication.SetCurrent.Level.Unchanged, CustomCurrent, CurrentPerAxis ) )
        {
          // Both the starting and the target positions go into the motion parameters; unlike
          // MoveBy, no position is read from the device.
          Communication.Motion mt = new Communication.Motion( new Communication.MotionParameters( currentPos, targetPos, speed ),
          id, true );
          Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( mt );
        }
      }
      catch ( Exception ex )
      {
        var firmExc = new FirmwareError( ex );
        if ( firmExc.IsStallOrDrift == true )
        {
          IsEncoderError = true;
        }
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/" + message );
        Proxy.Context.Events.Debug( this, "/" + message );
        CachedChannel.Flush( id );
        if ( IsEncoderError )
        {
          ClearEncoderError();
        }
      }
    }

    /// <summary>
    /// Absolute move: Steps is the target position, not a distance. Both the send and the cache go
    /// through CachedChannel keyed by Id.
    /// </summary>
    public virtual void MoveTo( int Id, int Steps, int Speed = 0 )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "MoveTo(): {0} to {1}", Id, Steps );
        Proxy.Context.Events.Debug( this, string.Format( "MoveTo(): {0} to {1}", Id, Steps ) );

        using ( var CurrentLevelControl = new CurrentLevelControl( CachedChannel, CurrentLevelSettings[Id],
        Speed, Communication.SetCurrent.Level.Unchanged, CustomCurrent, CurrentPerAxis ) )
        {
          Communication.Motion mt = new Communication.Motion( new Communication.MotionParameters( Steps, Speed ),
          Id, true );
          CachedChannel.SendAndWaitForCompletion( Id, mt );
        }
      }
      catch ( Exception ex )
      {
        var firmExc = new FirmwareError( ex );
        if ( firmExc.IsStallOrDrift == true )
        {
          IsEncoderError = true;
        }
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/MoveTo(): {0} to {1}", Id, Steps );
        Proxy.Context.Events.Debug( this, string.Format( "/MoveTo(): {0} to {1}", Id, Steps ) );
        // The cache is flushed for this axis only after an encoder error, and only once
        // ClearEncoderError has finished.
        if ( IsEncoderError )
        {
          ClearEncoderError();
          CachedChannel.Flush( Id );
        }
      }
    }

    /// <summary>
    /// Home is target position 0 through the absolute MoveTo, so homing shares its current control
    /// and encoder-error recovery.
    /// </summary>
    public virtual void MoveHome( int Id, int Speed = 0 )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "MoveHome(): {0}", Id );
        Proxy.Context.Events.Debug( this, string.Format( "MoveHome(): {0}", Id ) );

        // MoveTo handles its own exceptions first; this catch only sees what its ex.Handle lets
        // through.
        MoveTo( Id, 0, Speed );

      }
      catch ( Exception ex )
      {
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = Id
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/MoveHome(): {0}", Id );
        Proxy.Context.Events.Debug( this, string.Format( "/MoveHome(): {0}", Id ) );
      }
    }

    /// <summary>
    /// The shake command text comes from Shake.ToString() and is built before the current level is
    /// resolved. Unlike the moves, a failure here does not check for stall or drift.
    /// </summary>
    public virtual void Shake( Parameters.ShakeParameters Shake )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "Shake()" );
        Proxy.Context.Events.Debug( this, "Shake()" );
        Valvabex.Communication.Structures.Motion oc = new Communication.Motion
        {
          sq0 = Shake.ToString(),
          go = 1
        };
        Communication.SetCurrent.Level currentLevel = Communication.SetCurrent.Level.Unchanged;
        CurrentLevelPresetsAuto presetName = null;
        // Uses ResolveShake on Proxy.Motion's settings to pick the preset and level for this
        // shake.
        Proxy.Motion.CurrentLevelSettings.ResolveShake( Shake, out presetName, out currentLevel );
        using ( var CurrentLevelControl = new CurrentLevelControl( CachedChannel, presetName,
        currentLevel, Communication.SetCurrent.Level.Unchanged, CustomCurrent, CurrentPerAxis ) )
        {
          Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( oc );
        }

      }
      catch ( Exception ex )
      {
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/Shake()" );
        Proxy.Context.Events.Debug( this, "/Shake()" );
        // Flush with no key clears the cache on every exit.
        CachedChannel.Flush();
      }
    }

    /// <summary>
    /// Sends the orbital shake without a CurrentLevelControl, so no current level is applied around
    /// it.
    /// </summary>
    public virtual void ShakeOrbital( Communication.OrbitalShakeParameters orbitalShake )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "OrbitalShake()" );
        Proxy.Context.Events.Debug( this, "OrbitalShake()" );
        Valvabex.Communication.Structures.OperationOrbitalShake oc = new Communication.OperationOrbitalShake( orbitalShake );
        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( oc );

      }
      catch ( Exception ex )
      {
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/OrbitalShake()" );
        Proxy.Context.Events.Debug( this, "/OrbitalShake()" );
        CachedChannel.Flush();
      }
    }

    /// <summary>
    /// Sends an operation with go = -1 and no sq0 text, whereas every other operation here uses go
    /// = 1. It logs only to the event stream.
    /// </summary>
    public virtual void Abort()
    {
      try
      {
        Validate();
        Proxy.Context.Events.Debug( this, "Abort()" );

        Communication.Operation oc = new Communication.Operation
        {
          go = -1
        };

        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( oc );

      }
      catch ( Exception ex )
      {
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Context.Events.Debug( this, "/Abort()" );
        CachedChannel.Flush();
      }
    }

    #endregion
    #region IInitializable Members

    /// <summary>
    /// Dereferences Proxy without a null check, so it needs the proxy-taking constructor. The
    /// subscription is skipped quietly when Context or Events is null.
    /// </summary>
    public void Initialize()
    {
      if ( Proxy.Context != null && Proxy.Context.Events != null )
        Proxy.Context.Events.Subscribe( EventType.CommandResult, this );

      CachedChannel.Flush();
    }
    #endregion

    #region ISupportErrorEvents Members

    public ComponentErrorHandling ErrorHandling { get; set; }

    #endregion
    #region IValidate Members

    /// <summary>
    /// Throws ArgumentException when Proxy is null; otherwise the proxy's own Validate decides.
    /// </summary>
    public void Validate()
    {
      if ( Proxy == null )
        throw new ArgumentException( "Missing active instrument proxy", "Proxy" );

      Proxy.Validate();
    }
    #endregion
    #region ISetupIndependent members

    /// <summary>
    /// Sends one SleepMotionAxis per argument, each awaited before the next. For example, Sleep( 1,
    /// 3 ) sends two commands in that order, and an empty call sends none but still flushes the
    /// cache.
    /// </summary>
    public void Sleep( params object[] Parameters )
    {
      try
      {
        Validate();
        Proxy.Logger.DebugFormat( "Sleep()" );
        Proxy.Context.Events.Debug( this, "Sleep()" );

        foreach ( object parameter in Parameters )
        {
          ( parameter is int ).IsTrue( "Parameters" );
          // The IsTrue check on each argument runs before the cast to int on this line.
          Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(
          new Valvabex.Communication.Structures.SleepMotionAxis( (int)parameter ) );
        }
      }
      catch ( Exception ex )
      {
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/Sleep()" );
        Proxy.Context.Events.Debug( this, "/Sleep()" );
        CachedChannel.Flush();
      }
    }

    /// <summary>
    /// Mirrors Initialize by unsubscribing from CommandResult under the same null checks, then
    /// flushing the cache.
    /// </summary>
    public void Shutdown()
    {
      if ( Proxy.Context != null && Proxy.Context.Events != null )
        Proxy.Context.Events.Unsubscribe( EventType.CommandResult, this );

      CachedChannel.Flush();
    }

    #endregion
    #region Overrides
    /// <summary>
    /// CommandResult events from the subscription made in Initialize arrive here and are ignored.
    /// </summary>
    protected override void EventHandler( object Sender, EventType Type, Generics.Business.Event Payload )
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
    /// Unlike the other operations, this one does not call Validate first. The enum levels are cast
    /// to int and the command text goes out as the sq0 of one operation.
    /// </summary>
    public void SetEncoderParameter( int axisId, int label, StallReactionLevel stallReactionLevel, DriftReactionLevel driftReactionLevel, int direction )
    {
      try
      {
        Proxy.Logger.DebugFormat( "Encoder.Set(): {0}", axisId );
        Proxy.Context.Events.Debug( this, string.Format( "Encoder.Set(): {0}", axisId ) );

        Communication.EncoderSetupCommand oc = new Communication.EncoderSetupCommand
        {
          Axis = axisId,
          Label = label,
          StallReactionLevel = (int)stallReactionLevel,
          DriftReactionLevel = (int)driftReactionLevel,
          Direction = direction
        };
        Communication.Operation c = new Communication.Operation
        {
          sq0 = oc.ToString(),
          go = 1,
        };

        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( c );


      }
      catch ( Exception ex )
      {
        ex.AttachData( new ExceptionMetaData()
        {
          MotionAxisID = axisId
        } );
        ex.Handle( this, Proxy );
      }
      finally
      {
        Proxy.Logger.DebugFormat( "/Encoder.Set(): {0}", axisId );
        Proxy.Context.Events.Debug( this, string.Format( "/Encoder.Set(): {0}", axisId ) );
      }
    }
    /// <summary>
    /// Corrects position of motors after reading their current position.
    /// </summary>
    private void CorrectEncoderCoordinate()
    {
      // Reads every axis position before and after the correction only to log it, so each axis
      // costs two GetAxisInfo round trips plus the shared correction send.
      try
      {
        // read current positions in order to log it for debugging purpose
        Communication.Commands commands = new Communication.Commands();
        // The check runs before the first loop so a missing axis list fails before any command is
        // built.
        AxisIDs.NotNull( "AxisIDs have not been initialized" );

        foreach ( int axisId in AxisIDs )
        {
          int pos = GetAxisInfo( axisId )["CurrentPosition"].AsInt;
          Proxy.Logger.DebugFormat( "Before encoder correction: Axis Id: {0}, Current Position: {1}", axisId, pos );
        }

        // send command to set new correct encoder positions
        foreach ( int axisId in AxisIDs )
        {
          // Only Axis is set, so every other field of the setup command keeps its default value.
          Valvabex.Communication.Structures.EncoderSetupCommand currCommand = new Communication.EncoderSetupCommand
          {
            Axis = axisId,
          };
          commands.Add( currCommand );
        }

        // All axes' setup commands are joined into one operation, so the correction goes out as a
        // single send.
        Communication.Operation oc = new Communication.Operation
          {
            sq0 = commands.ToString(),
            go = 1,
          };
        Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( oc );


        // read current positions after the coordinates correction for debugging purpose
        foreach ( int axisId in AxisIDs )
        {
          int pos = GetAxisInfo( axisId )["CurrentPosition"].AsInt;
          Proxy.Logger.DebugFormat( "After encoder correction: Axis Id: {0}, Current Position: {1}", axisId, pos );
        }
      }
      catch ( Exception ex )
      {
        // Errors are passed to ex.Handle, so if it does not rethrow, ClearEncoderError still goes
        // on to clear the flag.
        ex.Handle( this, Proxy );
      }
    }

    /// <summary>
    /// Sends the same one-operation correction with no position reads and no try/catch, so any
    /// exception reaches the caller directly.
    /// </summary>
    public void CorrectEncoderCoordinateWithoutReadingInfo()
    {

      Communication.Commands commands = new Communication.Commands();
      AxisIDs.NotNull( "AxisIDs have not been initialized" );

      // send command to set new correct encoder positions
      foreach ( int currentAxisId in AxisIDs )
      {
        Valvabex.Communication.Structures.EncoderSetupCommand currCommand = new Communication.EncoderSetupCommand
        {
          Axis = currentAxisId,
        };
        commands.Add( currCommand );
      }

      Communication.Operation oc = new Communication.Operation
      {
        sq0 = commands.ToString(),
        go = 1,
      };
      Proxy.Context.CommunicationChannel.SendAndWaitForCompletion( oc );
    }

    /// <summary>
    /// Called from the move methods' finally blocks after a stall or drift. It waits,
    /// re-synchronises all axes, then resets the flag so the next move starts clean.
    /// </summary>
    private void ClearEncoderError()
    {
      // Blocks the calling thread for 2000 ms before any position is read or corrected.
      System.Threading.Thread.Sleep( 2000 );
      CorrectEncoderCoordinate();
      IsEncoderError = false;
    }

    #endregion

  }
}
