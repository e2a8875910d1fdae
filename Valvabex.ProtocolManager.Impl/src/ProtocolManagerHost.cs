using Valvabex.StorageManager.Contracts;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.ProtocolManager.Impl.Discovery;
using Valvabex.Protocols;
using Valvabex.Sessions;
using Valvabex.Products;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Services;
using Valvabex.Generics.Threading;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Extensions;
using Valvabex.StorageManager;
using System;


using log4net;
using System.Windows.Forms;
using System.Threading;
using System.ServiceModel;



namespace Valvabex.ProtocolManager.Impl
{
    /// <summary>
    /// Implements an instance of a PM host. 
    /// Monitors locking and unlocking of the PM from the exisence of a firmware protocol.
    /// Also tracks when PM is shutting down
    /// </summary>
    public static class ProtocolManagerHost
    {
        #region static

        /// <summary>
        /// determines if device is battery powered
        /// </summary>
        public static bool IsBatteryPowered
        {
            // Offline line status means the device runs from battery; an unknown status counts as
            // mains power.
            get
            {
                //determine system power setting
                try
                {
                    return
                        SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;
                }
                catch ( Exception e ) when ( e is NotImplementedException || e is TypeInitializationException )
                {
                    // Mono's Windows Forms has no power status (nor any without a display):
                    // unknown, so mains power.
                    return false;
                }
            }
        }
        /// <summary>
        /// Starts signaled, so the host is available until the first Lock resets it.
        /// </summary>
        private static ManualResetEvent m_HostAvailable = new ManualResetEvent( true );
        /// <summary>
        /// Only Lock writes this; Unlock leaves the last description in place.
        /// </summary>
        private static string m_HostLockedDesc = String.Empty;


        static log4net.ILog m_Log = Log.Initialize( );

        /// <summary>
        /// use to wait for host where there's no delagate to send wait request to
        /// </summary>
        /// <returns>true if host was available, or false on timeout </returns>
        public static bool WaitUntilAvailable( TimeSpan Timeout, bool AndLock = false, String Description = "" )
        {
            m_Log.DebugFormat( "Waiting on host available for {0}, Locking = '{1}', Description ='{2}'"  ,Timeout,AndLock , Description );

            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew( );
            TimeSpan remaining = Timeout;
            while ( true )
            {
                // Returns false without locking when the host stays locked past the timeout.
                if ( !(m_HostAvailable.WaitOne( remaining )) )
                {
                    m_Log.Debug( String.Format( "Wait timeout ({0})", Timeout ) );

                    return false;
                }

                if ( !AndLock )
                {
                    return true;
                }

                // The availability check and the lock happen under the same monitor, so only one
                // waiter can take the host; the others wait again for the remaining time.
                lock ( m_HostAvailable )
                {
                    if ( m_HostAvailable.WaitOne( 0 ) )
                    {
                        return Lock( Description );
                    }
                }

                if ( Timeout >= TimeSpan.Zero )
                {
                    remaining = Timeout - watch.Elapsed;
                    if ( remaining < TimeSpan.Zero )
                    {
                        remaining = TimeSpan.Zero;
                    }
                }
            }

        }

        /// <summary>
        /// Locks the host with a description
        /// </summary>
        /// <param name="Description"></param>
        /// <returns></returns>
        public static bool Lock( String Description )
        {
            // Locking on the event object serializes Lock and Unlock so the stored description
            // matches the reset that follows it.
            lock ( m_HostAvailable )
            {
                m_Log.DebugFormat( "Locking host for '{0}'", Description );
                
                // Throws on a null or empty description, after the log line but before the
                // description or event change.
                Validations.NotNullNorEmpty( Description, "Description" );

                m_HostLockedDesc = Description;

                // Lock never waits: it resets the event even when the host is already locked and
                // overwrites the description.
                return m_HostAvailable.Reset( );
            }
        }

        /// <summary>
        /// Unlocks the host with a message
        /// </summary>
        /// <param name="Message"></param>
        /// <returns></returns>
        public static bool Unlock( String Message )
        {
            lock ( m_HostAvailable )
            {
                m_Log.DebugFormat( "Unlocking host from '{0}'", Message );

                // Unlock does not check who locked the host; any caller releases it.
                return m_HostAvailable.Set( );
            }
        }
        /// <summary>
        /// The currently locked description
        /// </summary>
        public static String Description
        {
            get
            {
                return m_HostLockedDesc;
            }
        }
        /// <summary>
        /// terminates services. We need to free-up services from external clients so they can terminate the host process execution
        /// </summary>
        public static void Terminate( )
        {
            // Throws when the host stays locked for 30 seconds; otherwise the host is now locked
            // as "Shutting Down" and no other waiter can take it.
            Validations.IsTrue( WaitUntilAvailable( TimeSpan.FromSeconds( 30 ), true, "Shutting Down" ), "Termination failed" );
            
            try
            {
                //abort current tasks
                if ( ProtocolTasks.ActiveSubscriptions != null )
                {


                    // A fresh task manager over the shared subscriptions and sessions is enough to
                    // abort every task they hold.
                    ProtocolTasks tasks = new ProtocolTasks( ProtocolTasks.ActiveSubscriptions, ProtocolTasks.ActiveSessions );
                    tasks.AbortAll( true );
                }

            }
            finally
            {
                // Releases the shutdown lock even when aborting tasks throws.
                Unlock( "Shutting Down" );
            }
        }
        #endregion
    }

}
