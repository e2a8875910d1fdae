/*
 * Runs each product's idle protocol over and over on a background thread, one thread per session.
 * Install reads the product's idle protocol ID, loads that protocol from storage and marks it as
 * an idle protocol. It then starts a thread that loops until the session leaves the active
 * sessions. On each pass the thread waits while the session is not ready, runs the protocol once
 * and broadcasts the resulting properties to the session's subscribers. After that it sleeps for
 * the product's idle interval. The static dictionary is shared by all instances.
 */
using Valvabex.StorageManager.Contracts;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.Protocols;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Business;
using Valvabex.Generics.Services;
using Valvabex.Generics.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Valvabex.Sessions;

using log4net;
using System.Threading;





namespace Valvabex.ProtocolManager.Impl
{
    /// <summary>
    /// provides logic for managing tasks
    /// </summary>
    internal class ProtocolTasksIdle
    {


        //associate idle tasks to session
        static Dictionary<Guid, ManualResetEvent> m_IdleTasks = new Dictionary<Guid, ManualResetEvent>( );

        /// <summary>
        /// Takes the session ID as an object so it can serve as the break test passed to
        /// ProcUtils.WaitUntil. It counts a session as aborted once the session is gone from
        /// ProtocolTasks.ActiveSessions.
        /// </summary>
        private bool IsSessionAborted( object SessionID )
        {
            try
            {
                return !( ProtocolTasks.ActiveSessions.Contains( (Guid)SessionID ) );


            }
            catch
            {
                // Any failure, such as a missing session set or an argument that isn't a boxed
                // Guid, counts as not aborted, so the idle loop keeps running.
                return false;
            }
        }

        /// <summary>
        /// creates a new background thread to handle loop-back execution of each model's idle protocol
        /// </summary>
        public void Install( IProduct Product )
        {
            Validations.NotNull( Product, "Product" );

            //determine if product has an idle protocol
            IParameter param;
            // A product without an IdleProtocolID default property gets no idle thread, and
            // nothing is added to the dictionary.
            if ( !Product.DefaultProperties.TryGetValue( "IdleProtocolID", out param ) )
            {
                return;
            }


            // Any failure while loading or setting up, such as no active session for the product,
            // a failed retrieve or a duplicate session key at the dictionary Add, lands in the
            // catch below. It is logged, and no thread is started.
            try
            {
                //load the protocol
                ISession session = ProtocolTasks.ActiveSessions.GetByProductID( Product.ID );
                Guid idSession = session.ID; //copy to avoid locking reference to flag 

                StoredItem item;
                var client = ClientFactory<StorageManager.Client>.Create( Product.ClassName );
                client.Retrieve( param.AsValueTypeOf<Guid>(), out item );

                Protocol idleProtocol = item.As<Protocol>( );

                // The ProductIdle flag makes ProtocolTask skip storing product and protocol data
                // after each idle run.
                idleProtocol.Attributes = idleProtocol.Attributes | ProtocolAttributes.ProductIdle;

                // Lets Install block until the new thread is actually running, bounded by the idle
                // interval.
                var threadInstalled = new ManualResetEventSlim( false );

                // A zero interval is replaced by the configured IdleTaskIntervalMSec plus 100 ms.
                // With the config default of 5000, that gives 5100 ms.
                if ( TimeSpan.Zero == Product.RuntimeProperties.IdleTaskIntervalMSec )
                {
                    //set idle time to something small
                    Product.RuntimeProperties.IdleTaskIntervalMSec = TimeSpan.FromMilliseconds(  ProtocolManagerImpl.Config[ "IdleTaskIntervalMSec" ].AsInt ).Add( TimeSpan.FromMilliseconds( 100 ) );
                }


                //start the background thread
                Logger.DebugFormat( "Installing idle task, '{0}' - [{1}]", idleProtocol.Name, Product.RuntimeProperties.IdleTaskIntervalMSec );
                // The lambda captures idSession, session, idleProtocol and Product. Each pass
                // reads the interval from Product, so a changed interval takes effect on the next
                // wait.
                Thread thread = new Thread(  o =>
                                        {
                                            bool aborted = false;
                                            // Signalled before the one-second delay, so Install
                                            // returns without waiting for the first run.
                                            threadInstalled.Set( );

                                            Thread.Sleep( TimeSpan.FromSeconds( 1 ) ); //allow session abort to be signaled prior to thread execution
                                            // Order per pass: abort check, then readiness check,
                                            // then one run, then the interval wait. A not-ready
                                            // session loops back through the abort check every two
                                            // seconds.
                                            do
                                            {
                                                //check if session was aborted
                                                if ( aborted = IsSessionAborted( idSession ) )
                                                {
                                                    Logger.DebugFormat( "Aborting idle task, '{0}'", idleProtocol.Name );
                                                    break;
                                                }

                                                if ( !ProtocolTasks.IsSessionReady( idSession ) )
                                                {
                                                    Thread.Sleep( TimeSpan.FromSeconds( 2 ) ); //wait for no workload or PM to be unlocked
                                                    continue;
                                                }

                                                try
                                                {
                                                    Logger.DebugFormat( "Executing idle task, '{0}'", idleProtocol.Name );

                                                    //execute the protocol
                                                    ProductRuntimeProperties metrics = new ProductRuntimeProperties( );
                                                    // A new ProductRuntimeProperties object is filled on
                                                    // each run and becomes the payload of the broadcast
                                                    // below.
                                                    idleProtocol.ExecuteSync( session, metrics, 1 );

                                                    //broadcast status to session
                                                    ProtocolTasks.ActiveSubscriptions.RelayEvent( idSession,
                                                                                                        typeof(Discovery.ManagedDevices).Name,
                                                                                                        new Event( EventType.ProfileTaskDelta, WorkflowStatus.Running, new TimeStampedParameters( metrics ) ) );

                                                }
                                                catch ( OperationCanceledException ex )
                                                {
                                                    // A cancelled run is only logged. It then falls
                                                    // through to the normal interval wait, not the retry
                                                    // path.
                                                    Logger.Debug( ex.Message );
                                                }
                                                catch ( TypeInitializationException ex )
                                                {
                                                    //exit thread entirely. this result is fatal and not recoverable
                                                    Logger.ErrorFormat( "Aborting idle task, '{0}': {1}", idleProtocol.Name, ex.Message );
                                                    // Leaves the loop, which ends the thread. The
                                                    // session then has no idle task, and nothing here
                                                    // restarts it.
                                                    break;
                                                }
                                                catch ( Exception ex )
                                                {
                                                    Logger.WarnFormat( "Failed executing idle task, '{0}': {1}", idleProtocol.Name, ex.Message );
                                                    // A failed run waits the interval before the next
                                                    // attempt, ending early if the session is aborted.
                                                    TimeSpan retryTimeout = Product.RuntimeProperties.IdleTaskIntervalMSec;
                                                    aborted = ProcUtils.WaitUntil( ref retryTimeout, new ProcUtils.WaitBreak( IsSessionAborted ), idSession );
                                                    // Skips the interval wait at the end of the loop, so
                                                    // a failed run waits once, not twice. The while test
                                                    // still sees the result of WaitUntil.
                                                    continue;
                                                }


                                                Logger.Debug( "Idle task waiting..." );
                                                //wait for the specified time in msec
                                                TimeSpan idleTimeout = Product.RuntimeProperties.IdleTaskIntervalMSec;

                                                // A true result from WaitUntil ends the loop. False
                                                // means the full interval passed and another pass
                                                // starts.
                                                aborted = ProcUtils.WaitUntil( ref idleTimeout, new ProcUtils.WaitBreak( IsSessionAborted ), idSession );

                                            } while ( !aborted );

                                        }
                    );

                // Keyed by session, so a second Install for a session that already has an entry
                // throws here. That happens before Start, so the new thread never runs.
                m_IdleTasks.Add( idSession, new ManualResetEvent( true ) );

                // As a background thread it does not keep the process alive at shutdown.
                thread.IsBackground = true;
                thread.Start( );

                // The return value is ignored, so Install goes on after the interval even if the
                // thread never signalled.
                threadInstalled.Wait( Product.RuntimeProperties.IdleTaskIntervalMSec );
            }
            catch ( Exception e )
            {
                Logger.Error( e );
            }
        }
        /// <summary>
        /// Static, so every instance and every idle thread logs through this one logger.
        /// </summary>
        internal static log4net.ILog Logger = Log.Initialize( );
    } 
}
