using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Valvabex.Generics.Services;
using Valvabex.ProtocolManager.Contracts;

namespace Valvabex.ProtocolManager
{
    internal class Connection : Connection<Proxy, IProtocolManager>
    {
        /// <summary>
        /// Closing a duplex channel can hang (Mono), so a close gets this long before the channel
        /// is aborted.
        /// </summary>
        private static readonly TimeSpan CloseWait = TimeSpan.FromSeconds(5);
        private readonly InstanceContext m_Callback;

        public Connection(IEventCallback Callback)
        {
            m_Callback = new InstanceContext(Callback);
        }

        protected override void Recycle(string ContextID = null)
        {
            // Every new proxy carries the same callback, so events keep reaching the client after
            // a reconnect.
            m_ActiveProxy = new Proxy(m_Callback);
            m_ActiveProxy.Open();
        }

        public override void Close()
        {
            var proxy = m_ActiveProxy;
            m_ActiveProxy = null;
            if (proxy == null)
                return;

            var closing = Task.Run(() =>
            {
                try { proxy.Close(); }
                catch { proxy.Abort(); }
            });
            if (!closing.Wait(CloseWait))
            {
                try { proxy.Abort(); }
                catch { }
            }
        }
    }
}
