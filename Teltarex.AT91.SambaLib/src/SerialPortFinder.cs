/*
 * Lists COM ports by querying WMI, and builds COMPort objects that callers filter by device ID or
 * by USB vendor ID. Win32_SerialPort is queried first, and MSSerial_PortName is used only if that
 * gives no ports. A ManagementException from either query is ignored, so the result can be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    class SerialPortFinder
    {
        /// <summary>
        /// Get a List of all COM Ports found through WMI
        /// </summary>
        /// <param name="filter">Filter by PNP Device ID, e.g. VID or PID</param>
        /// <returns>List of matching COM Ports</returns>
        internal static List<COMPort> GetPorts( string filter = "" )
        {
            if( filter == null )
            {
                filter = string.Empty;
            }

            // The call with no arguments binds to the parameterless private overload, not to this
            // method. An empty filter matches every port because every string contains "".
            return GetPorts().Where( p => p.PNPDeviceID.ToLower().Contains( filter.ToLower() ) ).ToList();
        }

        internal static List<COMPort> GetUSBSerialPorts()
        {
            // Keeps ports whose device ID has a "vid_" entry that parses to something other than
            // -1.
            return GetPorts().Where( p => p.IsUSB == true ).ToList();
        }

        private static List<COMPort> GetPorts()
        {
            var returnList = new List<COMPort>();
            COMPort com;

            try
            {
                using( var searcher = new System.Management.ManagementObjectSearcher( "root\\CIMV2", "SELECT * FROM Win32_SerialPort" ) )
                {
                    foreach( System.Management.ManagementObject queryObj in searcher.Get() )
                    {
                        com = new COMPort();
                        com.Name = queryObj[ "DeviceID" ].ToString();
                        com.Description = queryObj[ "Description" ].ToString();
                        com.PNPDeviceID = queryObj[ "PNPDeviceID" ].ToString();
                        returnList.Add( com );
                    }
                }
            }
            catch( System.Management.ManagementException )
            {
                // Do Nothing
            }

            // The fallback runs when the first query either threw or returned no rows.
            if( returnList.Count > 0 )
            {
                return returnList;
            }

            // Fallback on MSSerial_PortName
            try
            {
                using( var searcher = new System.Management.ManagementObjectSearcher( "root\\WMI", "SELECT * FROM MSSerial_PortName" ) )
                {
                    searcher.Get();
                    foreach( System.Management.ManagementObject queryObj in searcher.Get() )
                    {
                        com = new COMPort();
                        com.Name = queryObj[ "PortName" ].ToString();
                        com.Description = string.Empty; // Not Returned
                        // In this source the instance name takes the place of the Plug and Play
                        // ID, so VID and PID parsing depends on whether it contains "vid_" and
                        // "pid_".
                        com.PNPDeviceID = queryObj[ "InstanceName" ].ToString();
                        returnList.Add( com );
                    }
                }
            }
            catch( System.Management.ManagementException )
            {
                // Do Nothing
            }

            return returnList;
        }
    }
}
