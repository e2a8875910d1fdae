/*
 * Keeps a static map from session IDs to the WCF duplex callback channels of subscribed clients
 * and pushes engine events to them. Subscribe and Unsubscribe add or remove the channel of the WCF
 * call being served. RelayEvent calls each channel of a session in turn and drops any channel
 * whose call throws. Every read and change of the map happens under a lock on the map itself.
 */
using Valvabex.StorageManager.Contracts;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.ProtocolManager.Impl.Discovery;
using Valvabex.Protocols;
using Valvabex.Sessions;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Services;
using Valvabex.Generics.Threading;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Extensions;
using Valvabex.StorageManager;
using System;
using System.Collections.Generic;


using log4net;
using System.Windows.Forms;
using System.ServiceModel;



namespace Valvabex.ProtocolManager.Impl
{
    /// <summary>
    /// provides additional logic for subscription to events
    /// </summary>
    internal class Subscriptions : IEventSubscription
    {
        /// <summary>
        /// The list allows duplicates. A client that subscribes twice with the same channel is
        /// stored twice and gets each event twice.
        /// </summary>
        static protected Dictionary<Guid, List<IEventCallback>> SessionIDToCallbacks = new Dictionary<Guid, List<IEventCallback>>( );
        internal static log4net.ILog Logger = Log.Initialize( );

        #region IEventSubscription Members

        /// <seealso cref="IEventSubscription"/>
        public void Subscribe( Guid SessionID )
        {
            try
            {
                Logger.Debug( "Session subscription requested" );
                //establish a subscription
                lock ( SessionIDToCallbacks )
                {
                    // Needs a WCF operation in progress. Outside one, Current is null and the call
                    // throws, so nothing is added.
                    IEventCallback callback = OperationContext.Current.GetCallbackChannel<IEventCallback>( );

                    if ( !SessionIDToCallbacks.ContainsKey( SessionID ) )
                    {
                        SessionIDToCallbacks.Add( SessionID, new List<IEventCallback>( ) );
                    }

                    SessionIDToCallbacks[ SessionID ].Add( callback );

                    Logger.DebugFormat( "Session '{0}' subscribed", SessionID );

                }
            }
            catch ( Exception e )
            {
                // Hands the failure to LogAndThrowAsFault, which logs it and turns it into a fault
                // for the calling client.
                FaultExceptions.LogAndThrowAsFault( Logger, e );
                Unsubscribe( SessionID, true );
            }
        }

        /// <seealso cref="IEventSubscription"/>
        public void Unsubscribe( Guid SessionID, bool IgnoreFailures )
        {
            try
            {
                Logger.Debug( "Session unsubscription requested" );
                //remove a subscription
                lock ( SessionIDToCallbacks )
                {
                    if ( SessionIDToCallbacks.ContainsKey( SessionID ) )
                    {
                        // Without an operation context, such as when called from RelayEvent's
                        // catch, the caller's channel can't be told apart. So the session entry is
                        // removed only when it holds exactly one channel. Two or more channels
                        // stay subscribed.
                        if ( OperationContext.Current != null )
                        {
                            IEventCallback callback = OperationContext.Current.GetCallbackChannel<IEventCallback>( );

                            if ( SessionIDToCallbacks[ SessionID ].Contains( callback ) )
                            {
                                // List.Remove drops only the first match, so a channel subscribed
                                // twice still receives events once after one Unsubscribe.
                                SessionIDToCallbacks[ SessionID ].Remove( callback );
                            }

                            // An emptied list is removed with its key, so ContainsKey alone tells
                            // whether a session has subscribers.
                            if ( SessionIDToCallbacks[ SessionID ].Count == 0 )
                            {
                                SessionIDToCallbacks.Remove( SessionID );
                            }
                        }
                        else if ( SessionIDToCallbacks[ SessionID ].Count == 1 )
                        {
                            SessionIDToCallbacks.Remove( SessionID );
                        }

                        Logger.DebugFormat( "Session '{0}' unsubscribed", SessionID );
                    }
                }
            }
            catch ( Exception e )
            {
                // With IgnoreFailures set, errors are swallowed without logging. This is how
                // RelayEvent uses it.
                if ( !IgnoreFailures )
                {
                    FaultExceptions.LogAndThrowAsFault( Logger, e );
                }
            }
        }
        /// <seealso cref="IEventSubscription"/>
        public void RelayEvent( Guid SessionID, String SenderName, Event Payload )
        {
           
            try
            {
                // With EventType used as flags, this is true when every bit of the type lies
                // within Profile. For example, Profile alone or a type of zero is dropped and
                // never reaches clients.
                if ( ( Payload.Type & EventType.Profile ) == Payload.Type )
                {
                     return;
                }


                // Callbacks run one after another while this lock is held. A slow client therefore
                // delays other relays, subscribes and unsubscribes until its call returns.
                lock ( SessionIDToCallbacks )
                {
                    if ( SessionIDToCallbacks.ContainsKey( SessionID ) )
                    {
                        List<IEventCallback> failures = new List<IEventCallback>( );

                        try
                        {
                            ParallelTasks tasks = new ParallelTasks( );
                            
                            foreach ( IEventCallback callback in SessionIDToCallbacks[ SessionID ] )
                            {
                                try
                                {
                                    callback.OnEvent( SenderName, Payload );
                                }
                                catch ( Exception ex )
                                {
                                    Logger.Error( "Callback failed", ex );
                                    // Failed channels are only collected here, because removing
                                    // from the list inside its foreach would throw
                                    // InvalidOperationException.
                                    failures.Add( callback );
                                }
                            }
                        }
                        finally
                        {
                            //remove those that failed, each matched by reference
                            foreach ( IEventCallback callback in failures )
                            {
                                // RemoveAll clears every duplicate entry of a failed channel, not
                                // just the first.
                                SessionIDToCallbacks[ SessionID ].RemoveAll( c => ReferenceEquals( c, callback ) );
                            }
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                Logger.Error( e );
                // Reached only for failures outside the per-callback handling. It then drops the
                // session's subscription under the no-operation-context rule, with errors ignored.
                Unsubscribe( SessionID, true );
            }
        }
        #endregion
    }
}
