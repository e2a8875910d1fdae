using System.ServiceModel;

namespace Valvabex.Generics.Services
{
    /// <summary>
    /// Represents a Client Proxy to a service
    /// </summary>
    /// <typeparam name="TProxy">A type inherited from Client Base to be proxied</typeparam>
    /// <typeparam name="TContract">The contract of the service that the TProxy will connect to</typeparam>
    public abstract class Connection<TProxy, TContract>
            where TProxy : ClientBase<TContract>
            where TContract : class
    {
        protected TProxy m_ActiveProxy = null;
        string m_ContextID;
        /// <summary>
        /// Implementations must assign a new proxy to m_ActiveProxy; Connect relies on it being
        /// non-null afterwards.
        /// </summary>
        protected abstract void Recycle(string ContextID = null);

        /// <summary>
        /// If this connection is currently connected to the end point this will resolve to the current client proxy instance
        /// </summary>
        public virtual TProxy ActiveProxy
        {
            get
            {
                return m_ActiveProxy;
            }
        }

        /// <summary>
        /// Indicates the connection is currently connected
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                if (m_ActiveProxy == null)
                {
                    return false;
                }
                return m_ActiveProxy.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Assert the client proxy is connected
        /// </summary>
        public virtual void Assert()
        {
            if (!IsConnected)
            {
                // Reconnects with the last context id that produced a live connection, or null if
                // none has.
                Connect(m_ContextID);
            }

            if (!IsConnected)
            {
                // Thrown when a reconnect attempt still leaves the proxy in a state other than
                // Opened.
                throw new CommunicationException("Failed to Connect");
            }
        }

        /// <summary>
        /// Closes the active connection proxy, or will abort if close fails, the connection proxy will be cleared.
        /// </summary>
        public virtual void Close()
        {
            if (m_ActiveProxy != null)
            {
                try
                {
                    m_ActiveProxy.Close();
                }
                catch
                {
                    try
                    {
                        m_ActiveProxy.Abort();
                    }
                    catch { }
                }
                finally
                {
                    // Cleared even when Close and Abort both fail, so the next Connect always
                    // recycles.
                    m_ActiveProxy = null;
                }
            }
        }

        /// <summary>
        /// Connect the current connection proxy to the endpoint.
        /// </summary>
        /// <param name="ContextID">Optional id to use for the Client ID</param>
        public virtual void Connect(string ContextID = null)
        {
            if (m_ActiveProxy == null)
            {
                Recycle(ContextID);
            }

            // Any proxy not in the Opened state, whether new or faulted, is closed or aborted and
            // replaced once; no retry follows.
            if (!IsConnected)
            {
                try
                {
                    m_ActiveProxy.Close();
                }
                catch
                {
                    try
                    {
                        m_ActiveProxy.Abort();
                    }
                    catch { }
                }
                finally
                {
                    Recycle(ContextID);
                }
            }

            if (IsConnected)
            {
                // The id is remembered only after a successful connection, so Assert never reuses
                // an id that failed.
                m_ContextID = ContextID;
            }
        }
    }
}
