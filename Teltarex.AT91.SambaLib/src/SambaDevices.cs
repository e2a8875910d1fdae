/*
 * Finds Samba devices by probing serial ports, reading each chip ID and building a SambaDevice for
 * every chip it recognises. USB ports with one specific vendor and product ID pair are tried
 * first, then ports that WMI did not report as USB. Progress is reported through the shared
 * MessageBroadcaster, whose events are forwarded to this class's static events only while an
 * enumeration runs. The public entry points either collect every device or stop at the first one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Provides access to all available Samba devices
    /// </summary>
    public static class SambaDevices
    {
        /// <summary>
        /// Event fired when communication status changes
        /// </summary>
        public static event EventHandler<ProgressChangedEventArgs> StatusChanged;

        /// <summary>
        /// Event fired when Debug Message is received
        /// </summary>
        public static event EventHandler<ProgressChangedEventArgs> DebugMessageSent;

        /// <summary>
        /// Enumerate returns all devices currently possessing communication with Samba Based chips
        /// </summary>
        public static IEnumerable<SambaDevice> Enumerate()
        {
            return Enumerate( false );
        }

        /// <summary>
        /// Returns the first device found
        /// </summary>
        public static SambaDevice GetFirstDevice()
        {
            // Stops probing after the first recognised chip; returns null when no device is found.
            IEnumerable<SambaDevice> devices = Enumerate( true );
            return devices.FirstOrDefault();
        }

        /// <summary>
        /// Enumerates all Teltarex devices supported by this library
        /// </summary>
        public static IEnumerable<TeltarexChipDefinition> GetSupportedDevices()
        {
            return ChipDefinitionFactory.GetSupportedDevices();
        }

        static IEnumerable<SambaDevice> Enumerate( bool returnFirstFound )
        {
            var results = new List<SambaDevice>();
            MessageBroadcaster messageBroadcaster = MessageBroadcaster.Instance;
            // Hooks the public event delegates onto the singleton so its messages reach callers;
            // they are removed again once enumeration finishes.
            messageBroadcaster.StatusChanged += StatusChanged;
            messageBroadcaster.DebugMessageSent += DebugMessageSent;

            messageBroadcaster.BroadcastStatus( "Enumerating Samba Devices" );

            List<string> allPorts = SerialPort.GetPortNames().ToList();
            List<string> definitelySAMBA = new List<string>();

            List<COMPort> usbPorts = SerialPortFinder.GetUSBSerialPorts();
            messageBroadcaster.BroadcastStatus( string.Format( "USB Serial Ports Found: {0}", string.Join( ", ", usbPorts.Select( c => c.Name ) ) ) );
            messageBroadcaster.BroadcastStatus( string.Format( "All COM Ports Found: {0}", string.Join( ", ", allPorts ) ) );
            foreach( var port in usbPorts )
            {
                // VID and PID are parsed from hex text, so these decimal constants are compared
                // with the parsed numeric values.
                if( port.VID == 1003 && port.PID == 24868 )
                {
                    definitelySAMBA.Add( port.Name );
                }
            }

            // USB ports that do not match the ID pair are dropped, while non-USB ports stay as
            // candidates; the matching ports are put at the front so they are probed first.
            var possibles = allPorts.Except( usbPorts.Select( c => c.Name ) ).ToList();
            possibles.InsertRange( 0, definitelySAMBA );

            messageBroadcaster.BroadcastStatus( string.Format( "Try find Samba devices on: {0}", string.Join( ", ", possibles ) ) );

            if( possibles.Count > 0 )
            {
                messageBroadcaster.BroadcastStatus( string.Format( "Trying to connect on: {0}", string.Join( ", ", possibles ) ) );
                foreach( string portName in possibles )
                {
                    var samba = new Samba( portName );
                    // Ports that do not answer the connection attempt are skipped silently and the
                    // next port is tried.
                    if( samba.TryConnect() )
                    {
                        var chipID = samba.ReadWord( (uint)SAM7Syntax.RegisterAddress.ChipID );
                        messageBroadcaster.BroadcastStatus( string.Format( "Chip ID: {0}", chipID.ToString( "X8" ) ) );

                        var chipDef = ChipDefinitionFactory.Create( chipID );
                        if( chipDef == null )
                        {
                            messageBroadcaster.BroadcastStatus( "Unable to Recognize Chip" );
                            // The connection is closed on both paths, so no port stays open after
                            // probing; a recognised chip's Samba object is handed to SambaDevice
                            // after its connection has been closed.
                            samba.CloseConnection();
                            continue;
                        }

                        messageBroadcaster.BroadcastStatus( string.Format( "{0} Chip Identified on Port {1}", chipDef.Name, portName ) );

                        samba.CloseConnection();

                        var result = new SambaDevice( samba, chipDef );
                        results.Add( result );

                        if( returnFirstFound )
                        {
                            messageBroadcaster.BroadcastStatus( string.Format( "First found device requested. Aborting further search" ) );
                            break;
                        }
                    }
                }

            }

            messageBroadcaster.BroadcastStatus( string.Format( "Enumerating Samba Devices Complete. {0} Device(s) Found", results.Count ) );

            // Removes the delegates added at the start so later broadcasts do not reach this
            // class's subscribers through this enumeration.
            messageBroadcaster.StatusChanged -= StatusChanged;
            messageBroadcaster.DebugMessageSent -= DebugMessageSent;

            return results;
        }
    }
}
