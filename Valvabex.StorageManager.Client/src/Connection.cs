/*
 * Builds each replacement proxy as a new Proxy, opens it, then sets the context ID, possibly null,
 * as its VolumeName.
 */
using Valvabex.Generics.Services;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager
{
    internal class Connection : Generics.Services.Connection<Proxy, IStorageManager>
    {
        protected override void Recycle(string ContextID = null)
        {
            m_ActiveProxy = new Proxy();
            m_ActiveProxy.Open();
            m_ActiveProxy.VolumeName = ContextID;
        }
    }
}
