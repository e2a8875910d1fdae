/*
 * Keeps this host's record in the storage manager and caches part numbers read from storage.
 * Register starts a background thread that first deletes the host's old connection and task
 * records from the default volume and from each named volume. It then stores a new host record and
 * sets the shared Registered event. Unregister waits on that event, flushes the same records again
 * and removes the host record. PartNumberRegistry answers lookups from an in-memory map and
 * rebuilds it from every volume plus the base volume when a name is not found.
 */
namespace Valvabex.ProtocolManager.Impl.Discovery
{
    using Valvabex.Generics;
    using Valvabex.Generics.Extensions;
    using Valvabex.Generics.Services;
    using log4net;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Collections.Generic;
    using Valvabex.Generics.Business.Inventory;
    using Contracts;
    using Client = Valvabex.StorageManager.Client;

    /// <summary>
    /// Caches part numbers from every storage volume plus the base volume.
    /// </summary>
    internal static class PartNumberRegistry
    {
        /// <summary>
        /// Holds the most recently loaded map; it starts empty, so the first lookup of any valid
        /// name always goes to storage.
        /// </summary>
        private static PartNumbers m_Registry = new PartNumbers();
        private static PartNumbers Registered
        {
            get
            {
                // Each read of Registered rebuilds the cache from storage, so it is costly and
                // replaces the old cache.
                m_Registry = new PartNumbers();
                string[] volumes;
                // This client only supplies the volume names and is disconnected before the
                // per-volume clients are created.
                Client infoClient = ClientFactory<Client>.Create();
                try
                {
                    // Passing true appends the empty base-volume name, so volumes A and B are read
                    // as A, B and "".
                    volumes = ManagedHost.GetVolumeNames(infoClient, true);
                }
                finally
                {
                    infoClient.Disconnect();
                }
                // Each per-volume client is disconnected in its finally block even when
                // enumeration or retrieval throws; that exception still leaves the getter.
                foreach (Client pc in  ClientFactory<Client>.CreateMultiple(volumes))
                {
                    try
                    {
                        Valvabex.StorageManager.Contracts.StoredIDList storedIDs;
                        Valvabex.Metadata.IdentifiableList types = new Valvabex.Metadata.IdentifiableList();
                        // Enumeration is limited to the stored type ID of PartNumber, so only
                        // part-number items are retrieved.
                        types.Add(Valvabex.StorageManager.Contracts.StoredItem.GetTypeID(typeof(PartNumber)));
                        pc.Enumerate(new Valvabex.StorageManager.Contracts.EnumerationCriteria() { TypeIDs = types }, out storedIDs);
                        // A volume with no part numbers is skipped without a batch retrieval.
                        if (storedIDs.Count > 0)
                        {
                            Valvabex.StorageManager.Contracts.StoredItemList storedParts;
                            pc.RetrieveBatch(storedIDs, out storedParts);
                            foreach (var storedPart in storedParts)
                            {
                                m_Registry.Add(storedPart.Value.As<PartNumber>());
                            }
                        }
                    }
                    finally
                    {
                        pc.Disconnect();
                    }
                }

                return m_Registry;
            }
        }
        /// <summary>
        /// Returns null for a null, empty or whitespace name, or when neither the cache nor the
        /// reload finds the name.
        /// </summary>
        public static PartNumber TryGetRegistered(string PartName)
        {
            PartNumber p = null;
            // Storage is queried only when the cached registry misses.
            if (!string.IsNullOrWhiteSpace(PartName) && !m_Registry.TryGetValue(PartName, out p) && null == p)
                Registered.TryGetValue(PartName, out p);
            return p;
        }
    }

    public static class ManagedHost
    {
        private const int ConnectRetries = 5;
        /// <summary>
        /// Used as the connect wait for every client created during registration and
        /// unregistration.
        /// </summary>
        private const int ConnectWaitMSec = 3000;

        internal static string[] GetVolumeNames(Client client, bool IncludingBaseVolume = false)
        {
            Valvabex.StorageManager.Contracts.StorageInfo si;
            // The given client is not disconnected here, so the caller still owns it.
            client.GetInfo(out si);

            // Allow [] volume as well.
            string[] volumes = si.Volumes;

            if (IncludingBaseVolume)
            {
                // The volumes are copied to a list so the empty base name can be appended without
                // changing the array from GetInfo.
                List<string> volumesAndRoot = volumes.ToList();
                volumesAndRoot.Add(string.Empty);
                volumes = volumesAndRoot.ToArray();
            }

            return volumes;
        }
        private static ILog Logger = Valvabex.Generics.Log.Initialize();
        /// <summary>
        /// Starts unsignalled and is set only by the registration thread and never reset, so once
        /// set, later Unregister waits return at once.
        /// </summary>
        private static ManualResetEvent Registered = new ManualResetEvent(false);

        /// <summary>
        /// Deletes the host's connection records and the task records under each of them. Failures
        /// are ignored so registration can still go on.
        /// </summary>
        private static void TryFlush(Guid HostID, Client Client)
        {
            Logger.DebugFormat("Flushing old data for volume '{0}'", (string.IsNullOrEmpty(Client.VolumeName) ? "Default" : Client.VolumeName));

            try
            {
                Valvabex.StorageManager.Contracts.StoredIDList connections;
                // The IDs found under HostID are treated as connections, and each of those IDs is
                // then enumerated in the same way to find its tasks.
                Client.Enumerate(new Valvabex.StorageManager.Contracts.EnumerationCriteria(HostID), out connections);

                Valvabex.StorageManager.Contracts.StoredIDList toRemove = new Valvabex.StorageManager.Contracts.StoredIDList();
                // Merging the connections first means the connection records are removed together
                // with their tasks in a single batch.
                toRemove.Merge(connections);

                foreach (Guid connectionID in connections.Keys)
                {
                    Valvabex.StorageManager.Contracts.StoredIDList tasks;

                    Client.Enumerate(new Valvabex.StorageManager.Contracts.EnumerationCriteria(connectionID), out tasks);
                    toRemove.Merge(tasks);
                }

                if (toRemove.Count > 0)
                {
                    Client.RemoveBatch(toRemove);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Flushes the default volume and then each named volume; the default-volume client is
        /// returned open for the caller.
        /// </summary>
        private static Client TryFlush(Guid HostID, int ConnectWaitMSec)
        {
            // Flush on default volume
            Client client = ClientFactory<Client>.Create(null, ConnectWaitMSec);

            // The default-volume client is flushed first, and the volume names are then read from
            // that same client.
            TryFlush(HostID, client);
            // The volume names are fetched without the empty base name.
            foreach (string v in GetVolumeNames(client))
            {
                Client volumeClient = ClientFactory<Client>.Create(v, ConnectWaitMSec);
                TryFlush(HostID, volumeClient);
            }


            // The caller uses this still-open client to store or remove the host record.
            return client;
        }

        public static bool RunningAsService
        {
            get;
            private set;
        }
        /// <summary>
        /// Registers on a background thread; Registered is signalled even on failure, so Unregister
        /// never waits longer than its timeout.
        /// </summary>
        public static void Register(bool IsService)
        {
            RunningAsService = IsService;

            System.Threading.Thread thread = new Thread(() =>
            {
                try
                {
                    Host host = new Host(null);

                    Logger.InfoFormat("Registering '{0}'", host.Name);

                    // Old records are removed before the new host record is stored.
                    Client client = TryFlush(host.ID, ConnectWaitMSec);

                    Logger.Debug("Creating new host record");
                    Valvabex.StorageManager.Contracts.StoredItem si = new Valvabex.StorageManager.Contracts.StoredItem(host, Valvabex.StorageManager.Contracts.StoredItemAttributes.None);
                    client.Store(si);
                }
                catch (Exception X)
                {
                    Logger.Error(X);
                }
                finally
                {
                    Registered.Set();
                }
            })
            { Name = "Host Registration", IsBackground = true };
            // Register returns without waiting, and because the thread is a background thread, the
            // process can exit while registration is still running.
            thread.Start();
        }

        public static void Unregister()
        {
            try
            {
                // Waits up to 18 seconds for registration, then unregisters anyway.
                Registered.WaitOne(5000 * 3 + 3000);

                Host host = new Host(null);

                Logger.InfoFormat("Unregistering '{0}'", host.Name);

                // Unregistering repeats the registration flush and then removes the host record
                // through the default-volume client.
                Client client = TryFlush(host.ID, ConnectWaitMSec);
                client.Remove(host.ID);
            }
            catch (Exception X)
            {
                Logger.Error(X);
            }
        }
    }
}
