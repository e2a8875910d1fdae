using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;

#region Class Contracts

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

#endregion

namespace Valvabex.Communication
{
    #region Class Attributes

    #endregion

    /// <summary>
    /// Finds HID devices whose VendorID and ProductID match the parameters. It scans on each
    /// Windows device-change message or by polling, registers matches with PortFactory, and reports
    /// differences through OnPortAdded and OnPortRemoved.
    /// </summary>
    public class PortUSBHIDDiscovery : IPortDiscovery, IInitializable, IRefreshable, IDisposable
    {
        #region Static Implementation

        /// <summary>
        /// Shared by every instance. The first instance in polling mode starts it, and it keeps
        /// polling every instance in m_Polled for the life of the process. Nothing here clears it,
        /// so later instances never start another.
        /// </summary>
        static Thread m_DeviceMonitor = null;

        /// <summary>
        /// Initialized polling-mode instances scanned by the shared monitor thread. Guarded by Lock.
        /// </summary>
        private static List<PortUSBHIDDiscovery> m_Polled = new List<PortUSBHIDDiscovery>();

        #endregion

        #region Private Members

        private Hid m_DeviceHIDInterop;
        private DeviceManagement m_DeviceManagementInterop;
        private WindowsMessages m_Messages;
        private bool m_PollingMode;

        private Guid m_DeviceID = Guid.Empty;
        private IntPtr m_DeviceNotificationsHandle = IntPtr.Zero;

        /// <summary>
        /// Snapshot from the last scan. Repopulate replaces it with a new list rather than editing
        /// it.
        /// </summary>
        private IPortIDList m_Discovered = new PortIDList();

        /// <summary>
        /// USB Human Interface Device (HID) implementations are passive devices and will not send packets until queried. 
        /// Since there is an inherent pipe/buffering between devices connected by USB, any packets received will be queued until there is no more room. 
        /// This means the packets returned will be those received since after the initial query. 
        /// There will never be a way to synchronize the connection physically, therefore the packets will be timestamped and the client software will compenstate for any timeouts that occur due to packets held in queues before they are released.
        /// While Windows HID supposedly enables unique peer2peer connection, our implementation is dedicated to a single control flow: one program alone with multiple devices controlling the device.
        /// </summary>
        private PortUSBHIDParameters m_Parameters = new PortUSBHIDParameters(0x23C5, 0x1, "USB");

        #endregion

        #region Protected Members

        /// <summary>
        /// Static, so all discovery instances share one lock. Monitor locks are reentrant, so the
        /// nested locks in Initialize, Refresh and the broadcasts do not deadlock on the same
        /// thread.
        /// </summary>
        protected static object Lock = new object();
        protected log4net.ILog Logger = Log.Initialize();

        #endregion

        #region Constructors

        public PortUSBHIDDiscovery(PortUSBHIDParameters Parameters, DiscoverySubscriber OnAdded = null, DiscoverySubscriber OnRemoved = null)
        {
            m_Parameters = Validations.NotNull(Parameters, nameof(Parameters));
            m_Parameters.Validate();
            m_PollingMode = m_Parameters["PollingMode"].AsBoolean;

            // Subscribed before Initialize so these handlers also see the devices reported by the
            // first Refresh.
            if (OnAdded != null) OnPortAdded += OnAdded;
            if (OnRemoved != null) OnPortRemoved += OnRemoved;

            Initialize();
        }

        /// <summary>
        /// Releases notifications when Dispose was never called. Cleanup resets each field it
        /// releases, so running it after Dispose repeats nothing.
        /// </summary>
        ~PortUSBHIDDiscovery()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            lock (Lock)
            {
                try
                {
                    m_Polled.Remove(this);

                    if (m_DeviceManagementInterop != null && m_DeviceNotificationsHandle != IntPtr.Zero)
                    {
                        m_DeviceManagementInterop.StopReceivingDeviceNotifications(m_DeviceNotificationsHandle);
                        // Zeroed so a second Cleanup does not stop notifications again.
                        m_DeviceNotificationsHandle = IntPtr.Zero;
                    }
                    
                    if (m_Messages != null)
                    {
                        // Unhooked before disposing so no further device message reaches OnDevice.
                        m_Messages.OnDeviceChange -= OnDevice;
                        m_Messages.Dispose();
                        m_Messages = null;
                    }

                    m_DeviceManagementInterop = null;
                    m_DeviceHIDInterop = null;
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("Cleanup Failure - {0}", ex);
                    throw;
                }
            }
        }

        #endregion

        #region Public Members

        #region Methods

        public void Dispose()
        {
            Cleanup();
        }

        /// <summary>
        /// Only device-change messages with a specific event code trigger a rescan. Exceptions are
        /// logged and swallowed so they never escape into the message loop that delivers them.
        /// </summary>
        public void OnDevice(Message Received)
        {
            try
            {
                Logger.Debug(Received);

                const int DBT_DEVNODES_CHANGED = 0x0007;
                const int WM_DEVICECHANGE = 0x0219;

                if (Received.Msg != WM_DEVICECHANGE) return;
                if (Received.WParam.ToInt32() == DBT_DEVNODES_CHANGED) return; // Ignore unspecific device notifications

                Refresh();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Rescans every 500 ms. Any exception ends the loop and the thread for good, and
        /// m_DeviceMonitor stays set, so Initialize will not start it again.
        /// </summary>
        private void DeviceMonitor()
        {
            try
            {
                while (true)
                {
                    // Scans every polling instance with Lock held.
                    lock (Lock)
                        foreach (var Instance in m_Polled.ToArray())
                            if (m_Polled.Contains(Instance)) Instance.Repopulate();
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #region Events
        public event DiscoverySubscriber OnPortAdded;
        public event DiscoverySubscriber OnPortRemoved;
        #endregion

        #region Properties
        #endregion

        #endregion

        #region Interface Implementations

        #region IInitializable

        /// <summary>
        /// Releases previous registrations first, so it can be called again. In polling mode
        /// nothing is found here; the first scan happens on the monitor thread.
        /// </summary>
        public virtual void Initialize()
        {
            lock (Lock)
            {
                try
                {
                    Cleanup(); // Ensure cleanup occurs before initialization

                    // USB Human Interface Device (HID) implementations are passive devices and will not send packets until queried. 
                    // Since there is an inherent pipe/buffering between devices connected by USB, any packets received will be queued until there is no more room. 
                    // This means the packets returned will be those received since after the initial query. 
                    // There will never be a way to synchronize the connection physically, therefore the packets will be timestamped and the client software will compenstate for any timeouts that occur due to packets held in queues before they are released.
                    // While Windows HID supposedly enables unique peer2peer connection, our implementation is dedicated to a single control flow: one program alone with multiple devices controlling the device.
                    m_DeviceHIDInterop = new Hid();
                    m_DeviceManagementInterop = new DeviceManagement();

                    // Translate the HID device name into a System.GUID
                    Hid.HidD_GetHidGuid(ref m_DeviceID);

                    // Either poll for device changes or register to be woken by Windows when a USB device change occurs
                    if (!m_PollingMode) Refresh(); // Populate all attached devices
                    else
                    {
                        m_Polled.Add(this);
                        if (m_DeviceMonitor == null) // Only one global device monitor necessary
                        {
                            // The thread scans each polling instance with its own parameters
                            // and updates that instance's list.
                            m_DeviceMonitor = new Thread((o => DeviceMonitor()));
                            m_DeviceMonitor.Name = "USBDeviceMonitor " + m_DeviceMonitor.ManagedThreadId;
                            // Background so the endless loop does not keep the process alive at exit.
                            m_DeviceMonitor.IsBackground = true;
                            m_DeviceMonitor.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("Initialization Failure - {0}", ex);
                    throw;
                }
                finally
                {
                    // Logged from finally, so it also appears after a failed initialization.
                    Logger.Debug("Ready");
                }
            }
        } 
        #endregion

        #region IPortDiscovery

        /// <summary>
        /// Builds a fresh list of matching device paths on every call. Paths that fail to open or
        /// to report attributes are left out.
        /// </summary>
        private IPortIDList FindDevices()
        {
            // Expensive, slow operation, be judicious
            IPortIDList Devices = new PortIDList();
            String[] DeviceList = new String[256];
            Devices.Clear();

            if (m_DeviceManagementInterop.FindDeviceFromGuid(m_DeviceID, ref DeviceList))
            {
                int VendorID = m_Parameters["VendorID"].AsInt, ProductID = m_Parameters["ProductID"].AsInt;
                foreach (var DevicePath in DeviceList)
                {
                     // Access 0 requests no read or write rights, which is enough to query
                     // attributes.
                     var Device =
                        FileIO.CreateFile(
                            FileName: DevicePath,
                            DesiredAccess: 0,
                            ShareMode: FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE,
                            SecurityAttributes: IntPtr.Zero,
                            CreationDisposition: FileIO.OPEN_EXISTING,
                            Flags: 0,
                            Template: 0
                        );

                    // HidD_GetAttributes requires Size to hold the structure size. It is set
                    // before each call because the structure is reused.
                    m_DeviceHIDInterop.DeviceAttributes.Size = Marshal.SizeOf(m_DeviceHIDInterop.DeviceAttributes);
                    try
                    {
                        // Seek devices matching the HID GUID (contains all USB devices) and our predefined VendorID & ProductID
                        if (Hid.HidD_GetAttributes(Device, ref m_DeviceHIDInterop.DeviceAttributes) && 
                            m_DeviceHIDInterop.DeviceAttributes.VendorID == VendorID && 
                            m_DeviceHIDInterop.DeviceAttributes.ProductID == ProductID)
                        {
                            Devices.Add(new PortID()
                            {
                                ClassName = "USB",
                                Name = DevicePath
                            });
                        }
                    }
                    finally
                    {
                        // Closed in finally even if the attribute query throws. A handle from a
                        // failed open is not closed.
                        if (!Device.IsInvalid) Device.Close();
                    }
                }
            }

            return Devices;
        }

        /// <summary>
        /// Registers every port before raising the event, so handlers already find them in
        /// PortFactory. Handlers run while Lock is held. An empty list logs nothing and raises
        /// nothing.
        /// </summary>
        private void BroadcastAdded(IPortIDList Ports)
        {
            lock (Lock)
            {
                if (Ports.Count > 0) Logger.Debug(@"ADDED:   " + Ports.ToString());

                foreach (IPortID ID in Ports)
                {
                    // Only the path is passed, so the registered port gets the default VendorID,
                    // ProductID and PollingMode rather than this instance's.
                    PortFactory.Register(new PortUSBHID(new PortUSBHIDParameters(Path: ID.Name)), true);
                }

                // Broadcast the devices which have changed
                if (Ports.Count > 0) if (OnPortAdded != null) { OnPortAdded(Ports); }
            }
        }

        private void BroadcastRemoved(IPortIDList Ports)
        {
            lock (Lock)
            {
                if (Ports.Count > 0) Logger.Debug(@"REMOVED: " + Ports.ToString());

                foreach (IPortID ID in Ports)
                {
                    PortFactory.Unregister(ID);
                }

                // Broadcast the devices which have changed
                if (Ports.Count > 0) if (OnPortRemoved != null) { OnPortRemoved(Ports); }
            }
        }

        /// <summary>
        /// Additions are broadcast before removals. The snapshot is replaced only after both
        /// succeed, so if a broadcast throws, the old list stays and the same differences come up
        /// on the next scan.
        /// </summary>
        private void Repopulate()
        {
            try
            {
                var NewDevicesFound = FindDevices();
                IPortIDList Added, Removed;
                NewDevicesFound.CompareTo(m_Discovered, out Added, out Removed);

                BroadcastAdded(Added);
                BroadcastRemoved(Removed);

                // Add the new devices
                m_Discovered = NewDevicesFound;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Unregisters every known port without raising OnPortRemoved. It then rescans against an
        /// empty list, so every attached device is registered again and reported through
        /// OnPortAdded.
        /// </summary>
        public virtual void Reset()
        {
            lock (Lock)
            {
                Logger.Debug("Resetting...");
                // Broadcast a removal of all devices
                foreach (var Dev in m_Discovered) PortFactory.Unregister(Dev);
                // Empties the list object itself, so a reference obtained earlier from Discovered
                // is emptied too.
                m_Discovered.Clear();

                // Initialize a new list of devices
                Repopulate();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; the lock only guards reading the field. After the
        /// next scan replaces it, a held reference keeps the old snapshot.
        /// </summary>
        public IPortIDList Discovered
        {
            get
            {
                lock (Lock)
                    return m_Discovered;
            }
        } 

        #endregion

        #region IRefreshable

        public virtual void Refresh()
        {
            lock (Lock)
            {
                Logger.Debug("Refreshing...");
                // Populate all new devices currently attached
                Repopulate();
            }
        }

        #endregion

        #endregion
    }
}
