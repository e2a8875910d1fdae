using System;
using System.Threading;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Products;
using ILog = log4net.ILog;
using Log = Valvabex.Generics.Log;

// ReSharper disable RedundantNameQualifier
// ReSharper disable ConvertClosureToMethodGroup

namespace Valvabex.Sessions
{
    public class SessionManager
    {
        /// <summary>
        /// Static, so all SessionManager instances share one registry of sessions.
        /// </summary>
        private static volatile SessionContexts m_Sessions;
        /// <summary>
        /// The claim is static and taken by the first instance created with an owner and uniqueness
        /// enforced; it is released when that instance is finalized.
        /// </summary>
        private static volatile Mutex m_Claimed = null;
        private static readonly object m_AddLock = new object();
        private bool m_OwnsClaim;
        private ILog m_Loggger = Log.Initialize();

        static SessionManager()
        {
            m_Sessions = new SessionContexts();
        }

        ~SessionManager()
        {
            if (m_OwnsClaim && m_Claimed != null)
            {
                m_Claimed.Close();
                m_Claimed = null;
            }
        }

        /// <summary>
        ///     Upon a successful channel connection sure up all of the associated sessions have valid channels
        /// </summary>
        private void OnChannelStatusHandler(IChannel Channel, ChannelStatus Status)
        {
            // On connect this only looks up the last session using the channel and logs it;
            // nothing is changed.
            if (Status == ChannelStatus.Connected)
            {
                ISession session = null;
                foreach (var entry in m_Sessions.Keys)
                {
                    if (m_Sessions[entry].Properties.CommunicationChannel == Channel)
                    {
                        session = m_Sessions[entry];
                    }
                }

                if (session != null)
                    Log.Initialize().DebugFormat("Session '{0}' contains a disconnected channel", session.ID);
            }
        }

        /// <summary>
        /// Does nothing when the product has no PortName; an existing channel is kept and the loop
        /// stops at once.
        /// </summary>
        private void HandleSessionChannel(ISession Session, int RetriesOnFailure = 3)
        {
            IParameter portName;
            if (!Session.Properties.ManagedProduct.RuntimeProperties.TryGetValue("PortName", out portName))
                return;

            var attributes = (ConnectionAttributes)Session.Properties.ManagedProduct.RuntimeProperties.ChannelAttributes;

            // Each failed connect is logged and retried until the count runs out; after the last
            // failure the session is left without a channel and no error is raised.
            for (; RetriesOnFailure > 0; RetriesOnFailure--)
            {
                try
                {
                    if (Session.Properties.CommunicationChannel == null)
                    {
                        var channel = ChannelFactory.Connect(portName.AsString, attributes);
                        // The handler is subscribed per connected channel and is removed again in
                        // TryUnregister.
                        channel.OnStatusUpdate += OnChannelStatusHandler;
                        Session.Properties.CommunicationChannel = channel;
                    }

                    break;
                }
                catch (Exception e)
                {
                    Log.Initialize()
                        .DebugFormat("Retrying to obtain session '{0}' channel, due to error: '{1}'", Session.ID,
                                     e.Message);

                    continue;
                }
            }
        }

        public SessionManager(IIdentifiable Owner = null, bool EnforceUniqueness = false)
        {
            if (Owner != null && m_Claimed == null && EnforceUniqueness)
            {
                m_Claimed = Validations.NotAlreadyClaimed(Owner);
                m_OwnsClaim = true;
            }
        }

        public ISession this[Guid SessionID]
        {
            get
            {
                var session = GetByID(SessionID);
                // The copy shares Properties with the stored session, so a channel connected here
                // is also attached to the registry entry.
                HandleSessionChannel(session);
                return session;
            }
        }

        /// <summary>
        /// Returns a copy of the first matching session, or throws when no session manages that
        /// product.
        /// </summary>
        public ISession GetByProductID(Guid ProductID)
        {
            foreach (var pair in m_Sessions)
            {
                var product = pair.Value.Properties.ManagedProduct;
                if (product != null)
                {
                    if (product.ID == ProductID)
                        return new SessionContext(pair.Value);
                }
            }

            throw new ArgumentException("Invalid product id", "ProductID");
        }

        public ISession GetByPortName(string PortName)
        {
            foreach (var pair in m_Sessions)
            {
                var product = pair.Value.Properties.ManagedProduct;
                IParameter sessionPortName;

                if (product != null)
                {
                    if (product.RuntimeProperties.TryGetValue("PortName", out sessionPortName))
                    {
                        // Ordinal string comparison, so port names must match exactly, including
                        // case.
                        if (PortName == sessionPortName.AsString)
                            return new SessionContext(pair.Value);
                    }
                }
            }

            throw new ArgumentException("Invalid session port name", "PortName");
        }

        public ISession GetByID(Guid SessionID)
        {
            if (!m_Sessions.ContainsKey(SessionID))
                throw new ArgumentException("Invalid session ID", "SessionID");

            return new SessionContext(m_Sessions[SessionID]);
        }

        /// <summary>
        ///     Add a session, unless a session for the same product is already active
        /// </summary>
        public Guid Add(ISession Session)
        {
            // Rejects a second session for the same product before anything is validated or
            // connected.
            lock (m_AddLock)
            {
                if (m_Sessions.Contains(Session.Properties))
                    throw new ArgumentException("An active session with these requested resources is already in progress", "Session");

                Session.Properties.Validate();
                HandleSessionChannel(Session);

                // When the ID is already present, the existing session is kept and the product and
                // channel must match; otherwise the validation call fails.
                m_Sessions.AddOrUpdate(Session.ID, Session, (id, existingSession) => 
                {
                    Validations.IsTrue(Session.Properties.ManagedProduct == existingSession.Properties.ManagedProduct, "Invalid session request: Product mismatch");
                    // Compares channel names, which requires both sessions to have a channel.
                    Validations.IsTrue(Session.Properties.CommunicationChannel.Name == existingSession.Properties.CommunicationChannel.Name, "Invalid session request: Channel mismatch");
                    return existingSession;
                });
            }

            return Session.ID;
        }

        /// <summary>
        /// Unregister channel notification updates
        /// </summary>
        /// <remarks>
        ///     Make a note that this channel was orphaned and an attempt was made to unregister the channel Status update handler.
        /// </remarks>
        private void TryUnregister(Guid SessionID)
        {
            if (!m_Sessions.ContainsKey(SessionID))
                return;

            // Reads the stored session, which holds the same channel as any copy handed out.
            var channel = m_Sessions[SessionID].Properties.CommunicationChannel;
            if (channel == null)
                return;

            try
            {
                channel.OnStatusUpdate -= OnChannelStatusHandler;
            }
            catch (Exception e)
            {
                Log.Initialize().ErrorFormat("Failed to unregister channel notifications, {0}", e.Message);
            }
        }

        /// <summary>
        ///     Disconnect a session based on its ID and de-initialize any communications port releasing any connection locks
        /// </summary>
        /// <remarks>
        ///     Note that a session ID must be valid and will throw an error if its not
        /// </remarks>
        public void Disconnect(Guid SessionID)
        {
            if (!m_Sessions.ContainsKey(SessionID))
                throw new ArgumentException("Invalid session ID", "SessionID");

            // The channel reference is cleared from the session after disconnecting.
            var channel = m_Sessions[SessionID].Properties.CommunicationChannel;
            if (channel != null)
            {
                TryUnregister(SessionID);
                ChannelFactory.Disconnect(channel);
                m_Sessions[SessionID].Properties.CommunicationChannel = null;
            }
        }

        /// <summary>
        /// Disconnect a session based on its ID and remove it from the pool of sessions
        /// </summary>
        /// <remarks>
        /// Note that a session ID does <b>NOT</b> have to exist and fails silently if it doesn't
        /// </remarks>
        public void Remove(Guid SessionID)
        {
            if (!m_Sessions.ContainsKey(SessionID))
                return;

            try
            {
                // The session is removed even when disconnecting throws, after which the exception
                // still propagates.
                Disconnect(SessionID);
            }
            finally
            {
                if (m_Sessions.ContainsKey(SessionID))
                {
                    ISession session;
                    m_Sessions.TryRemove(SessionID, out session);
                }
            }
        }

        /// <summary>
        /// Unknown IDs are ignored; flags are added on the stored session, not on a copy.
        /// </summary>
        public void Assign(Guid SessionID, SessionAttributes ToAssign)
        {
            if (!m_Sessions.ContainsKey(SessionID))
                return;

            ((SessionContext)m_Sessions[SessionID]).Attributes |= ToAssign;
        }

        public void Clear(Guid SessionID, SessionAttributes ToClear)
        {
            if (!m_Sessions.ContainsKey(SessionID))
                return;

            var ctx = ((SessionContext)m_Sessions[SessionID]);
            ctx.Attributes &= ~ToClear;
        }

        public bool Is(Guid SessionID, SessionAttributes ToCheck)
        {
            // No session id provided, all empty sessions are NonAuditable
            if (SessionID == Guid.Empty)
                return true;

            if (!m_Sessions.ContainsKey(SessionID))
                return false;

            // True only when every requested flag is set; an empty request is true for any known
            // session.
            return (m_Sessions[SessionID].Attributes & ToCheck) == ToCheck;
        }

        public SessionContexts Enumerate()
        {
            // Returns a clone so callers cannot change the shared registry through the result.
            return CloneFactory.Clone(m_Sessions);
        }

        public bool Contains(Guid SessionID)
        {
            return m_Sessions.ContainsKey(SessionID);
        }

        /// <summary>
        /// Removes every entry without disconnecting channels or unsubscribing handlers.
        /// </summary>
        public void Clear()
        {
            m_Sessions.Clear();
        }
    }
}
