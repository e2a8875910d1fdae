using Valvabex.StorageManager.Contracts;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Threading;
using Valvabex.Generics.Extensions;


using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;


namespace Valvabex.ProtocolManager.Impl
{
   

    /// <summary>
    /// wraps a protocol engine into a task
    /// </summary>
    internal class ProtocolTask : Task, IEventSub
    {
        #region attributes
        /// <summary>
        /// Every run of this task uses this one engine; it is set once in the constructor.
        /// </summary>
        readonly IProtocolEngine m_ProtocolEngine;
        ProtocolTasks m_TaskManager;
        internal WorkflowProgressMonitor ProgressMonitor { get; set; }
        /// <summary>
        /// Set only by Abort, so an engine that stops on its own still counts as a successful
        /// finish for the monitor.
        /// </summary>
        bool m_IsAborted;
        /// <summary>
        /// we save the finalized event for a later override to couple with other obtained metadata
        /// </summary>
        Event m_FinalizedEvent;
        /// <summary>
        /// Reset when Procedure starts; until then ActualTime counts from construction.
        /// </summary>
        DateTime m_BaselineTime = DateTime.UtcNow;

        #endregion

        #region constructor
        private log4net.ILog m_Logger = Log.Initialize( );
        /// <summary>
        /// constructs a new instance of protocol task
        /// </summary>
        /// <param name="Engine"></param>
        /// <param name="TaskManager"></param>
        public ProtocolTask( IProtocolEngine Engine, ProtocolTasks TaskManager )
            : base( false )
        {
            m_ProtocolEngine = Validations.NotNull( Engine, "Engine" );
            m_TaskManager = Validations.NotNull( TaskManager, "TaskManager" );


            //hook on to engine events
            m_ProtocolEngine.Subscribe( EventType.All & ~ ( EventType.RPC | EventType.Profile | EventType.Progress ), this );

            // The interval is derived from the stored baseline metrics; a protocol without
            // metrics gets empty ones, which the profiling run fills.
            if (Engine.Protocol.MetaData.Execution.Metrics == null)
                Engine.Protocol.MetaData.Execution.Metrics = new LiveMetrics();
            ProgressMonitor = new WorkflowProgressMonitor( m_ProtocolEngine.Events,
                                                            WorkflowProgressMonitor.GetOptimalInterval(Engine.Protocol.MetaData.Execution.Metrics.Baseline) ,
                                                           m_ProtocolEngine.Profiler);
        }
        #endregion

        #region fn

        /// <summary>
        /// Always returns true, so the monitor is always started and stopped by Procedure.
        /// </summary>
        private bool Profiled()
        {
            // Clears samples from any earlier run before new profile data is recorded.
            ProgressMonitor.Clear();

            // Firmware and offline protocols are never test-run for profiling; they get one step
            // lasting the estimated time, or no profile data when the estimate is zero.
            if (Engine.Protocol.Attributes.HasFlag(ProtocolAttributes.ProductFirmware) ||
                    Engine.Protocol.Attributes.HasFlag(ProtocolAttributes.ProductOffline) )
            {
                //we don't profile these, just launch the progress monitor with some info

                if ( Engine.Protocol.MetaData.Execution.EstimatedTime != TimeSpan.FromSeconds( 0 ) )
                {
                    ProfiledMetrics metrics = new ProfiledMetrics()
                    {
                        RunningTime = Engine.Protocol.MetaData.Execution.EstimatedTime,
                        StepCount = 1,
                    };

                    ProgressMonitor.RecordProfiled(Engine.Script.Context.Control, metrics );
                }

                return true;
            }

            // With no valid baseline the whole protocol runs once before the real run, so it runs
            // twice in total and takes about twice as long.
            if ( Engine.Protocol.MetaData.Execution.Metrics == null || !Engine.Protocol.MetaData.Execution.Metrics.Baseline.IsValid )
            {

                ProfiledMetrics profiled;

                m_Logger.InfoFormat("Profiling protocol '{0}'", Engine.Protocol.Name);

                //we don't have profiling data available.. execute in advance to profile
                m_ProtocolEngine.Profiler.Mode = ProfilerMode.Exclusive;
                ( (IExecutable)m_ProtocolEngine ).Execute( );
                // Relies on the profiling run to have filled Metrics; a null Metrics here throws,
                // and Procedure's catch and finally handle it.
                profiled = Engine.Protocol.MetaData.Execution.Metrics.Baseline;

                m_Logger.DebugFormat("Profiled protocol '{0}' at {1} steps, running for {2}", Engine.Protocol.Name, profiled.StepCount, profiled.RunningTime.ToCompactString( ));

                ProgressMonitor.RecordProfiled(Engine.Script.Context.Control, profiled );
            }
            else
            {

                //we have profiling data, launch the progress monitor
               
                m_Logger.DebugFormat("Previously profiled protocol '{0}' at {1} steps, ran for {2}", Engine.Protocol.Name, Engine.Protocol.MetaData.Execution.Metrics.Baseline.StepCount, Engine.Protocol.MetaData.Execution.Metrics.Baseline.RunningTime.ToCompactString( ));

                ProgressMonitor.RecordProfiled( Engine.Script.Context.Control,  Engine.Protocol.MetaData.Execution.Metrics.Baseline );
            }

            // Not reached on the firmware or offline path, which returns early, so those runs keep
            // whatever mode the profiler had.
            m_ProtocolEngine.Profiler.Mode = ProfilerMode.Shared;

            return true;
        }

        /// <summary>
        /// determines if protocol has specified attribute
        /// </summary>
        /// <param name="Attribute"></param>
        /// <returns></returns>
        private bool IsProtocol( ProtocolAttributes Attribute )
        {
            return m_ProtocolEngine.Protocol.Attributes.HasFlag( Attribute );
        }
        /// <summary>
        /// determines if product has specified attribute
        /// </summary>
        /// <param name="Attribute"></param>
        /// <returns></returns>
        private bool IsProduct( ProductAttributes Attribute )
        {
            return m_ProtocolEngine.Product.Attributes.HasFlag( Attribute );
        }

        #endregion

        #region AbstractTask
        /// <summary>
        /// executes the engine procdure
        /// </summary>
        /// <param name="Context"></param>
        public override void Procedure( object Context )
        {
          
            // Runs inside the try, so a profiling failure still gets the cleanup in finally.
            bool profiled = false;

            try
            {
                profiled = this.Profiled();
                IsComplete = false;
                m_Logger.DebugFormat("Executing protocol '{0}'", Engine.Protocol.Name);
                // Resets the start time so ActualTime excludes the profiling run.
                m_BaselineTime = DateTime.UtcNow;

                if (profiled)
                {
                    ProgressMonitor.Start();
                }

                ( (IExecutable)m_ProtocolEngine ).Execute( );
                m_Logger.DebugFormat("Executed protocol '{0}' at {1} steps, running for {2}", Engine.Protocol.Name, Engine.Profiler.Metrics.StepCount, Engine.Profiler.Metrics.RunningTime.ToCompactString( ));
               

            }
            catch (Exception e)
            {
                // The report is stored before the rethrow so the failure reaches storage even if
                // the caller does not handle it.
                TryStoreErrorReport(e);

                m_Logger.Error(String.Format("Protocol '{0}' execution failed", Engine.Protocol.Name), e);
                throw;
            }
            finally
            {

                m_Logger.InfoFormat("Protocol '{0}' execution complete", Engine.Protocol.Name);


                // Stopped as failed only when this task was aborted; engine errors still count as
                // finished.
                if ( profiled )
                {
                    ProgressMonitor.Stop( !m_IsAborted );
                }

                // The firmware host unlock comes first so the host is released even if the later
                // steps fail.
                TryUnlockHostForFWProtocol( );

                // Persisting reads ActualTime and IsComplete is still false here, so the Engine
                // getter keeps updating the result's actual time.
                TryPersistProtocolProduct();

                TryStoreProtocolEngineErrors();

                // Set before the final event goes out, so clients told the run finished see the
                // task as complete, and later Engine reads stop overwriting ActualTime.
                IsComplete = true;

                TryRelayFinalizedEvent( );

                TryQueueDiscoveryRefresh( );

                IsActive = false;
            }
        }

        private TimeSpan ActualTime
        {
            get
            {
                return DateTime.UtcNow - m_BaselineTime;
            }
        }

        /// <summary>
        /// getter returns our protocol engine
        /// </summary>
        internal IProtocolEngine Engine
        {
            get
            {
                if ( !IsComplete )
                {
                    // Each read while running refreshes the result's actual time; after completion
                    // the last value stays.
                    m_ProtocolEngine.Result.Metadata.Execution.ActualTime = ActualTime;
                }

                return m_ProtocolEngine;
            }
        }

        internal ProtocolTasks TaskManager
        {
            get
            {
                return m_TaskManager;
            }
        }

        /// <summary>
        /// external entity send's a high level message the the engine
        /// </summary>
        /// <param name="Message"></param>

        public void Message(String Message)
        {
            Engine.Events.Publish( this, new Event( EventType.Message, WorkflowStatus.Running, new TimeStampedMessage( Message ) ) );
        }
        /// <summary>
        /// external entity send's a RPC reply
        /// </summary>
        /// <param name="RPCID"></param>
        /// <param name="Reply"></param>
        
        public void RPC( Guid RPCID, object Reply )
        {
            Engine.Events.Publish( this, new Event( EventType.RPCReply, WorkflowStatus.Running, new TimeStampedRPCReply( RPCID ){ Reply = Reply } ) );
        }   
        /// <seealso cref="Tasks"/>
        public override string Name
        {
	        get
            {
                // Named after the result's protocol ID, so tasks running the same protocol share a
                // name.
                return m_ProtocolEngine.Result.ProtocolID.ToString( );
            }
        }
        /// <seealso cref="Tasks"/>
        public override Guid ID
        {
	        get
            {
                // The task ID is the result ID, so events relayed for this task carry the result
                // ID.
                return m_ProtocolEngine.Result.ID;
            }
        }
        /// <seealso cref="Tasks"/>
        public override void Abort( )
        {
            //mark to indicate this was aborted by manager
            m_IsAborted = true;

            Engine.Abort( );
        }
        /// <seealso cref="Tasks"/>
        public override void Continue( )
        {
            Engine.Continue( );
        }
        /// <seealso cref="Tasks"/>
        public override void Pause( )
        {
            Engine.Pause( );
        }
        /// <seealso cref="Tasks"/>
        public override void Pause( int MSec )
        {
            Engine.Pause( MSec );
        }

        #endregion


        private void TryRelayFinalizedEvent( )
        {
            try
            {
                // Throws when no Finished event arrived, so aborted or failed runs only log a
                // warning and send no final event.
                Validations.NotNull( m_FinalizedEvent, "Task did not finish" );

                TaskManager.RelayTaskEvent( this.ID, this.GetType( ).Name, m_FinalizedEvent );

            }
            catch ( Exception e )
            {
                m_Logger.Warn( e.Message );
            }
        }

        private void TryPersistProtocolProduct( )
        {
            try
            {
                //update our stored product and protocol for subsequent reference (carry-over)

                if ( IsProtocol( ProtocolAttributes.ProductIdle ) )
                {
                    // Idle runs repeat in the background and must not overwrite the stored product
                    // or protocol.
                    return;
                }

                // Lazy query; it runs inside AddErrorMessages after the old messages are cleared.
                var excList = Engine.Exceptions.Select( exc => exc.GetInnerMostException( ) );

                ProductRuntimeProperties runtimeProperties = m_ProtocolEngine.Product.RuntimeProperties;
                runtimeProperties.ClearErrorMessages( );
                runtimeProperties.AddErrorMessages( excList );


                // Products already marked as persisted are not stored again, and their protocol
                // metrics are not updated either.
                if ( !IsProduct( ProductAttributes.WasPersisted ) )
                {

                    //update our product
                    this.TryStore( m_ProtocolEngine.Product, m_ProtocolEngine.Product.ClassName );

                    // Only error-free, profiled protocols update the baseline; firmware and
                    // offline runs are never timed this way.
                    if ( m_ProtocolEngine.Exceptions.Count == 0 &&
                         !m_ProtocolEngine.Protocol.Attributes.HasFlag( ProtocolAttributes.ProductOffline ) &&
                            !m_ProtocolEngine.Protocol.Attributes.HasFlag( ProtocolAttributes.ProductFirmware )
                        )
                    {
                        //update our protocol metrics
                        var metaData = m_ProtocolEngine.Protocol.MetaData;
                        // ActualTime is measured from the start of the real run, so it leaves out
                        // the profiling run.
                        metaData.Execution.Metrics.InProgress.RunningTime = ActualTime;
                        metaData.Execution.Metrics.SetAsBaseline( );
                        this.TryStore( m_ProtocolEngine.Protocol, m_ProtocolEngine.Product.ClassName );

                    }
                }
            }
            catch ( Exception e )
            {
                m_Logger.Warn( e.Message );
            }

        }

        private void TryStoreErrorReport( Exception Err )
        {
            ErrorReport report = null;

            try
            {
                // A null error stores nothing.
                if ( Err == null )
                {
                    return;
                }

                //this will get decorated by the storage manager during Store
                report = new ErrorReport( Err )
                {
                    ID = Guid.NewGuid( ),
                    Name = String.Format("{0} - {1}", m_ProtocolEngine.Protocol.Name, m_ProtocolEngine.Result.ID ),

                  
                };

                // Guards against reports without metadata; the report is still stored with only ID
                // and Name.
                if ( report.MetaData != null )
                {
                    report.MetaData.ProtocolName = m_ProtocolEngine.Protocol.Name;
                    report.MetaData.FullStackTrace = Err.StackTrace;
                    report.MetaData.TimeStamp = DateTime.UtcNow;
                }

                StorageManager.Client client = new StorageManager.Client( m_ProtocolEngine.Product.ClassName );
                client.Store( new StoredItem( report ) );
            }
            catch ( Exception e )
            {
               

                if ( report != null )
                {
                    // Storage failures are only logged so they never hide the original execution
                    // error.
                    m_Logger.WarnFormat( "Error report '{0}' failed to persist! ({1})", report.Name, e );
                }
                else
                {
                    m_Logger.Warn( e );
                }
            }
        }

        private void TryStoreProtocolEngineErrors( )
        {
            if ( m_ProtocolEngine == null )
            {
                return;
            }

            // Each engine exception becomes its own report, so a failing run that also threw
            // stores its first error twice: once from the catch and once here.
            foreach ( var exc in m_ProtocolEngine.Exceptions )
            {
                TryStoreErrorReport( exc );
            }

        }
        private void TryQueueDiscoveryRefresh( )
        {
            try
            {
                //queue a discovery refresh if this protocol is a HW packet
                if ( IsProtocol( ProtocolAttributes.Instruments ) )
                {
                    // Runs on a background thread so the 10 second delay does not hold up
                    // Procedure's finally, and the thread does not keep the process alive.
                    Thread thread = new Thread(
                                    o =>
                                    {
                                        //allow time for subscriptions to be notified of this last event
                                        Thread.Sleep( TimeSpan.FromSeconds( 10 ) );

                                        //allow time before next instrument state request (reset threshold)
                                        Discovery.ManagedDevices.Reset( );
                                    } );

                    // The managed thread ID is available before Start, so the name is unique among
                    // live threads.
                    thread.Name = "RefreshDiscovery" + thread.ManagedThreadId;
                    thread.IsBackground = true;

                    thread.Start( );
                }

            }
            catch ( Exception e )
            {
                m_Logger.Warn( e.Message );
            }
        }

        private void TryUnlockHostForFWProtocol( )
        {
            try
            {
                // Only RelayValuationUpdate protocols unlock, and they unlock whatever description
                // holds the host.
                if ( IsProtocol( ProtocolAttributes.RelayValuationUpdate ) )
                {
                    //always unlock the host when packet is done
                    ProtocolManagerHost.Unlock( String.Format( "Firmware protocol '{0}' execution complete", m_ProtocolEngine.Protocol.DisplayName ) );
                }
            }
            catch ( Exception e )
            {
                m_Logger.Warn( e.Message );
            }
        }


        #region IEventSub
        /// <summary>
        /// relays events from our protocol engine to all session subscriptions
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Type"></param>
        /// <param name="Payload"></param>
        protected virtual void EventHandler( Object Sender, EventType Type, Event Payload )
        {
            // Events during the profiling run are dropped and none reach clients.
            if ( Engine.Profiler.IsExclusive )
            {
                //event relay not required while in profiler exclusive mode
                return;
            }

            // The Finished event is held back and sent only after persistence and error storage in
            // Procedure's finally.
            if ( Payload.Status == WorkflowStatus.Finalized )
            {
                //cache this event to produce finally
                m_FinalizedEvent = Payload;
            }
            else
            {

                m_Logger.Debug( String.Format( "{0} received from {1}", Type.ToString( ), Sender.ToString( ) ) );

                //relay event to session subscribers
                TaskManager.RelayTaskEvent( this.ID,
                                            Sender.GetType( ).Name,
                                            Payload );
            }
        }
        /// <seealso cref="IEventSub"/>
        public Generics.Business.EventHandler Handler
        {
            get
            {
                //handle in-proc 
                return new Generics.Business.EventHandler( EventHandler );
            }
        }
        /// <seealso cref="IEventSub"/>
        public Metadata.ExecutionType HandlerExecution
        {
            get
            {
                //execute as blocking and in-proc
                return Metadata.ExecutionType.Synchronious;
            }
        }

        #endregion


        public override Exception Error
        {
            get
            {
                //the engine might contain a usable error description
                if ( Engine != null &&
                        Engine.Exceptions.Count > 0 )
                {
                    // The first engine exception takes priority over any error set on the task.
                    return Engine.Exceptions[ 0 ];
                }

                return base.Error;
            }
            set
            {
                base.Error = value;
            }
        }
    }
  
}
