using System;
using System.ServiceModel;
using System.Threading.Tasks;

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
        /// How long one open of a new proxy may take, and how many proxies are tried before the last
        /// one is waited for without a bound.
        /// </summary>
        private static readonly TimeSpan OpenWait = TimeSpan.FromSeconds(10);
        private const int OpenAttempts = 3;

        /// <summary>
        /// Recycle opens a new proxy. Under Mono that open can wait without end: the service's TCP
        /// listener now and then accepts a connection and never answers it, while later connections
        /// are served. So an open gets OpenWait; then that proxy is aborted and a new one (a new
        /// connection) opened in its place. Failures of the open itself pass on as before.
        /// </summary>
        private void RecycleWithin(string ContextID)
        {
            for (int attempt = 1; ; attempt++)
            {
                var opening = Task.Factory.StartNew(() => Recycle(ContextID), TaskCreationOptions.LongRunning);
                if (attempt == OpenAttempts || Task.WaitAny(new Task[] { opening }, OpenWait) == 0)
                {
                    opening.GetAwaiter().GetResult();
                    return;
                }
                try
                {
                    m_ActiveProxy.Abort();
                }
                catch { }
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
                RecycleWithin(ContextID);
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
                    RecycleWithin(ContextID);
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
