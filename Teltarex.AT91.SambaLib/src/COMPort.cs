/*
 * Wraps a serial port's name, description and Plug and Play device ID, and reads USB vendor and
 * product IDs out of that ID string.
 */
using System;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    class COMPort
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PNPDeviceID { get; set; }
        public short VID { get { return GetID( "vid_" ); } }
        public short PID { get { return GetID( "pid_" ); } }
        public bool IsUSB { get { return ( VID != -1 ); } }

        private short GetID( string keyword )
        {
            short val = -1;

            if( !this.PNPDeviceID.ToLower().Contains( keyword ) )
            {
                return (short)val;
            }

            // Takes the four characters after the keyword, found case-insensitively, and parses
            // them as hex; a failed parse leaves 0, and "FFFF" parses as -1, which makes IsUSB
            // false.
            short.TryParse( this.PNPDeviceID.Substring( this.PNPDeviceID.ToLower().IndexOf( keyword ) + keyword.Length, 4 ), System.Globalization.NumberStyles.HexNumber, null, out val );
            return (short)val;
        }
    }
}
