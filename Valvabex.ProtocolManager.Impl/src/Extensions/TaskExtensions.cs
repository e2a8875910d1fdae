using System;
using log4net;
using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.ProtocolManager.Impl.Extensions
{
    internal static class TaskExtensions
    {
        internal static ILog Logger = Log.Initialize();

        /// <summary>
        /// Stores ToStore again over its stored copy in the volume, keeping that copy's parent.
        /// Best effort: a failure is logged and reported by the return value.
        /// </summary>
        internal static bool TryStore(this ProtocolTask Task, IIdentifiable ToStore, string VolumeName)
        {
            try
            {
                var client = new Valvabex.StorageManager.Client(VolumeName);
                try
                {
                    StoredItem stored;
                    client.Retrieve(ToStore.ID, out stored);
                    client.Store(new StoredItem(ToStore, stored.ParentID, StoredItemAttributes.None));
                }
                finally
                {
                    client.Disconnect();
                }
                return true;
            }
            catch (Exception X)
            {
                Logger.WarnFormat("'{0}' failed to persist: {1}", ToStore.ID, X.Message);
                return false;
            }
        }
    }
}
