/*
 * Tracks attach and detach events for the USB HID devices chosen in Monitor, keeping an in-memory
 * list of discovered devices, a report of errors and device notes, and matching device and product
 * records in storage. Each event callback first takes the host's "Discovery" lock, releasing it in
 * a finally block, and also locks on Logger so attach and detach handling never interleave. On
 * attach, each port is identified through ManagedProducts.TryQuery; a matched product is stored
 * with its device under the product's client, and every device is stored under the host. On detach
 * or suspend, sessions on the port are disconnected and announced, and on detach the device and
 * the records stored under its ID are removed from every volume's store.
 */
using log4net;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Windows;
using Valvabex.Generics.Business;
using Valvabex.Generics.Services;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Sessions;
using Valvabex.Products;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace Valvabex.ProtocolManager.Impl.Discovery
{
    using Client = Valvabex.StorageManager.Client;

    /// <summary>
    /// Monitors device attachments and detachments, and maintains a
    /// list of all managed instruments.
    /// 
    /// Assigned devices that are removed are cleaned up from storage.
    /// </summary>
    public static class ManagedDevices
    {
        /// <summary>
        /// Also used as the lock object by OnUSBAdded and OnUSBRemoved, so both handlers run one at
        /// a time against Discovered, Report and storage.
        /// </summary>
        internal static ILog Logger = Log.Initialize();
        /// <summary>
        /// Non-null once Monitor has run; Monitor and Reset test it as the started flag, and
        /// OnUSBAdded resets it after a failed device query.
        /// </summary>
        internal static PortUSBHIDDiscovery USBDiscovery;
        /// <summary>
        /// Set by Monitor with only a suspend callback; nothing else reads it.
        /// </summary>
        static SystemPowerEventsDispatcher m_PowerEvents = null;

        /// <summary>
        /// Holds every device seen in an attach callback, matched to a product or not; entries are
        /// removed by ID on detach.
        /// </summary>
        public static DeviceList Discovered { get; private set; }

        /// <summary>
        /// Keyed by ReportKeys: Errors and Devices hold string arrays, Updated holds the time of
        /// the last change.
        /// </summary>
        public static ParameterList Report { get; private set; }

        static ManagedDevices()
        {
            Discovered = new DeviceList();
            Report = new ParameterList();
        }

        static class ReportKeys
        {
            public const String Errors = "Errors";
            public const String Devices = "Devices";
            public const String LastUpdated = "Updated";
        }

        /// <summary>
        /// Rebuilds the array for the key and stores it again, e.g. Errors ["a"] plus "b" becomes
        /// ["a", "b"]; a missing key starts a one-element array. Every append also refreshes
        /// Updated.
        /// </summary>
        private static void AppendToReport(String Key, String Message)
        {
            IParameter p;
            if (Report.TryGetValue(Key, out p))
            {
                var list = p.AsTypeOf<String[]>().ToList();
                list.Add(Message);
                Report.AddAsParameter(Key, list.ToArray());
            }
            else
                Report.AddAsParameter(Key, new[] { Message });
            Report.AddAsParameter(ReportKeys.LastUpdated, DateTime.Now);
        }

        /// <summary>
        /// Updated gets the current time; any other key gets an empty array.
        /// </summary>
        private static void ResetReport(String Key)
        {
            if (Key == ReportKeys.LastUpdated)
                Report.AddAsParameter(Key, DateTime.Now);
            else
                Report.AddAsParameter(Key, new String[0]);
        }

        /// <summary>
        /// Protected call-back handler for USB device discovery. 
        /// </summary>
        /// <param name="List">The local Port ID(s) list of the added device</param>
        private static void OnUSBAdded(IPortIDList List)
        {
            // Gives up on this attach if the lock is not free within three seconds; the try whose
            // finally unlocks starts only after the lock is held.
            if (!ProtocolManagerHost.WaitUntilAvailable(TimeSpan.FromSeconds(3), true, "Discovery"))
                return;
            try
            {
                // Selective suspend is turned off for this hardware ID string before any device is
                // queried.
                SystemPowerSelectiveSuspend.Disable("VID_23C5&PID_0001");
                lock (Logger)
                {
                    // Cleared on each attach event, so the report describes only the latest one.
                    ResetReport(ReportKeys.Errors);
                    ResetReport(ReportKeys.Devices);
                    ResetReport(ReportKeys.LastUpdated);

                    //get the storage client that serves this host
                    var client = ClientFactory<Client>.Create();
                    // Returning here still passes through the outer finally, so the lock is
                    // released.
                    if (client == null) return;

                    var updatedList = new StoredItemList();
                    var host = new Host();
                    // connected keeps only the last device's TryQuery result, while handled
                    // becomes true once any product batch is stored.
                    var connected = true;
                    var handled = false;

                    foreach (var instance in List)
                    {
                        Logger.InfoFormat("'{0}' device added: {1}", instance.ClassName, instance.Name);

                        var device = new Device(instance.Name, instance.ClassName, instance.ID);
                        IProduct product;
                        ProductRuntimeProperties devProps;

                        // The branch below tests the out values rather than this return value.
                        connected = ManagedProducts.TryQuery(device, out devProps, out product);
                        //success - perform storage transactions on our managed products
                        if (devProps != null && product != null)
                        {
                            try
                            {
                                var storedList = new StoredItemList();

                                Logger.DebugFormat("Found '{0}' device '{1}'", product.ClassName, product.Name);
                                // The storage client is chosen by the product's class name. The
                                // device is stored under the host ID and the product under the
                                // device ID, which is the parent link OnUSBRemoved follows when it
                                // enumerates by device ID.
                                var productClient = ClientFactory<Client>.Create(product.ClassName);
                                if (productClient != null)
                                {
                                    storedList.Add(new StoredItem(device, host.ID));
                                    storedList.Add(new StoredItem(product, device.ID));
                                    try
                                    {
                                        productClient.StoreBatch(storedList);
                                        handled = true;
                                    }
                                    catch (Exception e)
                                    {
                                        AppendToReport(ReportKeys.Errors, "Storage failure: " + e.Message);
                                    }
                                    finally { productClient.Disconnect(); }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message);
                                AppendToReport(ReportKeys.Errors, instance.ClassName + " connection failure: " + e.Message);
                            }
                        }
                        else
                        {
                            //pick up where the model left off on error - the runtime properties
                            var errors = Serialization.ToXML(devProps);
                            // The serialized runtime properties carry any error messages added
                            // while resolving the template, such as an unregistered part number.
                            AppendToReport(ReportKeys.Errors, instance.ClassName + " device detected but is misconfigured");
                            AppendToReport(ReportKeys.Devices, errors);
                        }

                        //append even if it didn't make it to the list of managed ones
                        Discovered.Update(device);
                        // Every device is stored under the host whatever the match result; the
                        // batch is written once after the loop.
                        updatedList.Add(new StoredItem(device, host.ID));
                    }

                    try
                    {
                        // A storage failure is logged and reported, but the discovered list has
                        // already been updated.
                        client.StoreBatch(updatedList);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                        AppendToReport(ReportKeys.Errors, "Storage failure: " + e.Message);
                    }
                    finally
                    {
                        client.Disconnect();
                        if (!handled)
                            Logger.Warn("Failed to match device with stored definitions, ignoring");
                        // When the last queried device did not answer, the USB discovery interface
                        // is reset.
                        if (!connected && USBDiscovery != null)
                            USBDiscovery.Reset();
                    }
                }
            }
            finally
            {
                // The unlock result is checked, so a failed release raises through Validations.
                Validations.IsTrue(ProtocolManagerHost.Unlock("Discovery"), "Discovery unlock failure");
            }
        }

        /// <summary>
        /// Disconnects all devices before sleep
        /// </summary>
        private static void HandleOnSuspend()
        {
            // Treats a suspend like removing every device: each active session is disconnected and
            // announced.
            if (ProtocolTasks.ActiveSessions != null)
            {
                foreach (var session in ProtocolTasks.ActiveSessions.Enumerate())
                    HandleDeviceDisconnectForSession(session.Key);
            }
        }

        private static void HandleDeviceDisconnectForSession(Guid idSession)
        {
            // The session is disconnected first, then subscribers get a Disconnected event with
            // Abort status, relayed under this class name.
            ProtocolTasks.ActiveSessions.Disconnect(idSession);
            ProtocolTasks.ActiveSubscriptions.RelayEvent(idSession,
                typeof(ManagedDevices).Name, new Event(EventType.Disconnected, WorkflowStatus.Abort,
                    new TimeStampedMessage("Device removed")));

        }

        /// <summary>
        /// Protected call-back handler for USB device removal. Considers only managed
        /// and known product/device assignments. Clean up is performed accordingly.
        /// </summary>
        /// <param name="List">The local Port ID(s) list of the removed device</param>
        private static void OnUSBRemoved(IPortIDList List)
        {
            // Detach waits only 200 ms for the lock before skipping the event.
            if (!ProtocolManagerHost.WaitUntilAvailable(TimeSpan.FromMilliseconds(200), true, "Discovery"))
                return;
            try
            {
                lock (Logger)
                {
                    foreach (var instance in List)
                    {
                        try
                        {
                            Guid idSession;
                            try
                            {
                                // A port with no active session throws here, and continue skips
                                // it; other failures during disconnect are logged as warnings.
                                idSession = ProtocolTasks.ActiveSessions.GetByPortName(instance.Name).ID;
                            }
                            catch { continue; }

                            HandleDeviceDisconnectForSession(idSession);
                        }
                        catch (Exception e) { Logger.Warn(e.Message); }
                    }
                    //Gather all the volumes on this host
                    var hostClient = ClientFactory<Client>.Create();
                    // Volume names are read through the host client, which is disconnected once
                    // the per-volume clients exist.
                    var volumes = ManagedHost.GetVolumeNames(hostClient, true);
                    //create a client for each volume
                    var clients = ClientFactory<Client>.CreateMultiple(volumes);
                    if (hostClient != null) hostClient.Disconnect();
                    foreach (var client in clients)
                    {
                        // A null client ends the whole handler, leaving later volumes untouched;
                        // the outer finally still unlocks.
                        if (client == null) return;
                        var removedList = new StoredIDList();

                        foreach (var instance in List)
                        {
                            // Logged once per volume, since this loop runs inside the client loop.
                            Logger.InfoFormat("'{0}' device removed: {1}", instance.ClassName, instance.Name);

                            //been remembered and configured, kill it and its dependants
                            var storedDevice = new StoredID(instance.Name);
                            // The port's ID is the key used both in storage and in Discovered.
                            storedDevice.ID = instance.ID;
                            Discovered.RemoveByID(storedDevice.ID);

                            removedList.Add(storedDevice);
                            StoredIDList shelvedProducts;
                            // Enumerating by the device ID returns the records stored under it,
                            // such as its product, which join the removal batch.
                            client.Enumerate(new EnumerationCriteria(storedDevice.ID), out shelvedProducts);
                            removedList.Merge(shelvedProducts);
                        }
                        try
                        {
                            client.RemoveBatch(removedList);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message);
                            AppendToReport(ReportKeys.Errors, "Storage failure: " + e.Message);
                        }
                        finally { client.Disconnect(); }
                    }
                }
            }
            finally
            {
                Validations.IsTrue(ProtocolManagerHost.Unlock("Discovery"), "Discovery unlock failure");
            }
        }

        /// <summary>
        /// Start monitoring discovery events
        /// </summary>
        public static void Monitor()
        {
            // A second call does nothing, so only one discovery object and dispatcher exist.
            if (USBDiscovery != null) return;
            Logger.Info("Monitoring");
            // Attach and detach callbacks are wired here; the power dispatcher gets only the
            // suspend handler, the other two slots are null.
            USBDiscovery = new PortUSBHIDDiscovery(new PortUSBHIDParameters(0x23C5, 1, "USB", true), new DiscoverySubscriber(OnUSBAdded), new DiscoverySubscriber(OnUSBRemoved));
            m_PowerEvents = new SystemPowerEventsDispatcher(HandleOnSuspend, null, null);
        }

        /// <summary>
        /// Reset our USB interface
        /// </summary>
        public static void Reset()
        {
            // Does nothing before Monitor has run.
            if (USBDiscovery == null) return;
            Logger.Info("Resetting");
            USBDiscovery.Reset();
        }
    }
}
