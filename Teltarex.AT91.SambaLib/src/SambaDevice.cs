/*
 * Acts as the public entry point for one chip reached over a Samba connection. Opening the link
 * detects whether it runs over USB or DBGU and checks the chip ID. After that, reads, writes and
 * firmware loads are routed to the right place. Writes in the RAM or peripheral ranges go straight
 * over the Samba link, and writes in the flash range go through Flash. Firmware loading runs a
 * fixed sequence: unlock, optional erase, mode setup, programming, optional verify, then the boot
 * and security settings. Status, debug and progress events are forwarded to the shared
 * MessageBroadcaster instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading;
using System.Management;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    public class SambaDevice
    {
        private Samba samba;
        private Flash flash;
        private TeltarexChipDefinition chipInfo;
        private bool safeMode = false;
        /// <summary>
        /// Holds the detected link type after the first Open; Unknown means detection runs again.
        /// </summary>
        private ConnectionTechnology connectionTech = ConnectionTechnology.Unknown;
        private MessageBroadcaster messageSender = MessageBroadcaster.Instance;

        private RAM ram = new RAM();
        private ROM rom = new ROM();
        private InternalPeripherals peripherals = new InternalPeripherals();

        internal SambaDevice(string _port, TeltarexChipDefinition def)
        {
            samba = new Samba(_port);
            flash = new Flash(samba, def);
            chipInfo = def;
        }

        internal SambaDevice(Samba smb, TeltarexChipDefinition def)
        {
            samba = smb;
            flash = new Flash(samba, def);
            chipInfo = def;
        }

        [Description("Indicates current connection status")]
        [Category("Connection")]
        [DisplayName("Is Open")]
        public bool IsOpen
        {
            get { return samba.IsConnected; }
        }

        [Description("Switches read/write engine into a safe and slow word-by-word mode")]
        [DisplayName("Safe Mode")]
        [Category("General")]
        public bool SafeMode
        {
            get { return safeMode; }
            // Safe mode hands Unknown to the Samba layer instead of the detected type.
            // connectionTech keeps the detected value, so turning safe mode off restores it.
            set { safeMode = value; samba.ConnectionTech = safeMode ? ConnectionTechnology.Unknown : connectionTech; }
        }

        [Category("Connection")]
        [Description("Name of the Serial port device is connected to")]
        [DisplayName("Port Name")]
        public string PortName
        {
            get { return samba.PortName; }
        }

        [Description("Name of the device to display")]
        [DisplayName("Display Name")]
        [Category("General")]
        public string DisplayName
        {
            get { return  string.Format("{0} on {1}", chipInfo.Name, samba.PortName); }
        }

        [DisplayName("Chip Info")]
        [Description("Information on chip's specific parameters")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Category("General")]
        public TeltarexChipDefinition ChipInfo
        {
            get { return chipInfo; }
        }

        public void Open()
        {
            // The link type is set before the ID read, so that read already uses the chosen
            // transfer mode. On an ID mismatch the exception leaves the connection open.
            samba.OpenConnection();
            SetConnectionType();

            if (chipInfo.ID != ReadChipID())
            {
                throw new SambaException("Chip ID Mismatch");
            }
        }

        public void Close()
        {
            samba.CloseConnection();
        }

        public void UpdateFW(string fwFile, FWLoaderAttributes attr)
        {
            if(!File.Exists(fwFile))
            {
                throw new FileNotFoundException("FW file does not exist");
            }

            if (!samba.IsConnected)
            {
                throw new SambaException("No Connection to Device");
            }

            // Fixed pauses of 500 ms before and 200 ms after loading; the reset happens only when
            // ResetAfterLoad is set.
            Thread.Sleep(500);
            LoadFW(fwFile, attr);
            Thread.Sleep(200);

            if (attr.HasFlag(FWLoaderAttributes.ResetAfterLoad))
            {
                Reset();
            }
        }

        public event EventHandler<ProgressChangedEventArgs> StatusChanged
        {
            // Handlers attach to the shared broadcaster instance, which Efc also uses, so they
            // receive messages from the flash layer as well.
            add { messageSender.StatusChanged += value; }
            remove { messageSender.StatusChanged -= value; }
        }

        public event EventHandler<ProgressChangedEventArgs> DebugMessageSent
        {
            add { messageSender.DebugMessageSent += value; }
            remove { messageSender.DebugMessageSent -= value; }
        }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged
        {
            add { messageSender.ProgressChanged += value; }
            remove { messageSender.ProgressChanged -= value; }
        }

        internal void Write(byte[] data, uint addr)
        {
            if(data == null)
            {
                throw new ArgumentNullException("Data array can't be null");
            }

            if(data.Length == 0)
            {
                throw new ArgumentOutOfRangeException("Data Array", "Data array can't be empty");
            }

            // addr + data.Length is computed as long (uint plus int), so the end check cannot
            // wrap. For example, 4 bytes at EndAddr - 4 pass and 4 bytes at EndAddr - 3 fail.
            if ((addr >= ram.StartAddr && addr + data.Length <= ram.EndAddr) ||
                (addr >= peripherals.StartAddr && addr + data.Length <= peripherals.EndAddr))
            {
                samba.WriteData(data, addr);
            }
            else if(addr >= flash.StartAddr && addr + data.Length <= flash.EndAddr)
            {
                // Writes in the flash range go through Flash rather than the raw Samba transfer.
                flash.Write(data, addr);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Memory Address", "Writing to this memory space is not supported");
            }
        }

        internal byte[] Read(uint addr, uint size)
        {
            if(addr + size >= rom.EndAddr && addr <= peripherals.StartAddr)
            {
                throw new ArgumentOutOfRangeException("Memory Address", "Reading from this memory space is not supported");
            }
            return samba.ReadData(addr, size);
        }

        internal void SetLockRegion(uint region, bool doLock)
        {
            flash.SetLockRegion(region, doLock);
        }

        internal void ToggleLock(bool doLock)
        {
            flash.ToggleLock(doLock);
        }

        internal List<uint> GetLockedRegions()
        {
            return flash.GetLockedRegions();
        }

        internal void Reset()
        {
            // Writes the reset control register with the constant upper byte and bits 2 and 0 set;
            // the status message follows with no read-back.
            samba.WriteWord((uint)SAM7Syntax.RegisterAddress.MC_RSTC_CR, 0xA5000000 | 1u << 2 | 1u << 0);
            SendStatusMessage("CPU Reset Complete");
        }

        internal void Go(uint addr)
        {
            samba.Go(addr);
            SendStatusMessage(string.Format("Go To Address 0x{0:X8} Complete", addr));
        }

        /// <summary>
        /// data must not be null. Reads back exactly data.Length bytes from addr and compares them
        /// byte by byte. A mismatch returns false rather than throwing; LoadFW turns that into a
        /// FlashException.
        /// </summary>
        internal bool Verify(byte[] data, uint addr)
        {
            SendStatusMessage(string.Format("Verification requested, reading {0} bytes from memory", data.Length));

            byte[] readFromFlash = Read(addr, (uint)data.Length);
            SendStatusMessage(string.Format("Read complete. {0} bytes read from memory", readFromFlash.Length));

            if (!data.SequenceEqual(readFromFlash))
            {
                SendStatusMessage("Verification failed");
                return false;
            }

            SendStatusMessage("Verification passed");

            return true;
        }
        private void LoadFW(string file, FWLoaderAttributes options)
        {
            // The size is checked from file metadata before reading and again on the bytes
            // actually read.
            if (new FileInfo(file).Length > flash.Size)
            {
                throw new ArgumentOutOfRangeException("FW File", "FW file size exceeeds memory size");
            }

            byte[] fw = File.ReadAllBytes(file);

            if (fw.Length > flash.Size)
            {
                throw new ArgumentOutOfRangeException("FW File", "FW file size exceeeds memory size");
            }

            // Locks are cleared before any erase or write takes place.
            if(flash.IsLocked())
            {
                flash.ToggleLock(false);
            }

            if (options.HasFlag(FWLoaderAttributes.EraseAllFlash))
            {
                flash.EraseAll();
            }
            // With EraseAllFlash the whole flash was just erased, so eraseEachPage is false;
            // without it, true makes SetFMR clear bit 7 for the page writes.
            flash.SetFMR(!options.HasFlag(FWLoaderAttributes.EraseAllFlash));

            flash.UpdateFW(fw, options.HasFlag(FWLoaderAttributes.Lock));
            
            if (options.HasFlag(FWLoaderAttributes.Verify))
            {
                // The whole image is compared against memory starting at flash.StartAddr.
                if(!Verify(fw, flash.StartAddr))
                {
                    throw new FlashException("FW Verification Failed. Data read back from flash does not match supplied binary data.");
                }
            }

            // The boot flag is written only when it is not already set; the security bit is
            // applied last, after programming and verification.
            if(!flash.BootsFromFlash)
            {
                flash.SetBootFromFlash();
            }

            if (options.HasFlag(FWLoaderAttributes.SetSecurityBit))
            {
                flash.SetSecurityBit();
            }
        }

        private void SetConnectionType()
        {
            // Detection runs only while the cached type is Unknown, so reopening the device reuses
            // the first result.
            if(connectionTech == ConnectionTechnology.Unknown)  //Do Auto Detect
            {
               connectionTech = GetConnectionType();
            }

            SendStatusMessage("Connection Type: " + connectionTech.ToString());
            samba.ConnectionTech = safeMode ? ConnectionTechnology.Unknown : connectionTech;
        }

        private UInt32 ReadChipID()
        {
            uint cidr = samba.ReadWord((uint)SAM7Syntax.RegisterAddress.ChipID);
            SendStatusMessage("Chip ID: " + cidr.ToString("X"));
            return cidr;
        }

        private ConnectionTechnology GetConnectionType()
        {
            uint UDPState = samba.ReadWord((uint)SAM7Syntax.RegisterAddress.UdpGlobalState);
            DebugWriteLine("UDP State Register: " + UDPState.ToString("X8"));

            // Values above 0xFF are treated as a failed read.
            if (UDPState > 0xFF)
            {
                throw new SambaException("Device read error");
            }
            
            // Bit 1 selects USB: state 0x3 gives USB and 0x1 gives DBGU.
            if ((UDPState & 0x2) > 0)
            {
                return ConnectionTechnology.USB;
            }
            
            return ConnectionTechnology.DBGU;
        }

        private void SendStatusMessage(string message)
        {
            messageSender.BroadcastStatus(message);
        }

        private void DebugWriteLine(string message)
        {
            messageSender.DebugWriteLine(message);
        }
    }
}
