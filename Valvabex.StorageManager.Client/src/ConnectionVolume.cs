/*
 * Recycling replaces the active proxy with a newly created and opened ProxyVolume; the context ID
 * is ignored.
 */
using Valvabex.Generics.Services;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager
{
    internal class ConnectionVolume : Connection<ProxyVolume, IStorageVolumeManager>
    {
        protected override void Recycle(string ContextID = null)
        {
            m_ActiveProxy = new ProxyVolume();
            m_ActiveProxy.Open();
        }
    }
}
