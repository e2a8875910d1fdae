/*
 * Fills the simulated port's parameter set with identity, firmware and service fields, so the
 * simulator can be described like an instrument.
 */
using System;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Windows;
using System.Reflection;
namespace Valvabex.Communication
{
    /// <summary>
    /// Parameters of the simulated port
    /// </summary>
    [Contains(Key = "PortName", Type = typeof(String))]
    [Contains(Key = "RuntimeFlags", Type = typeof(int))]
    [Contains(Key = "FWID", Type = typeof(String))]
    [Contains(Key = "FWRev", Type = typeof(String))]
    [Contains(Key = "FPGAID", Type = typeof(String))]
    [Contains(Key = "FPGARev", Type = typeof(String))]
    // Information Area
    [Contains(Key = "InstrumentName", Type = typeof(String))]
    [Contains(Key = "SerialNumber", Type = typeof(String))]
    [Contains(Key = "ServiceDue", Type = typeof(DateTime))]
    public class PortSimParameters : PortParameters
    {
        public PortSimParameters()
        {
            AddAsParameter("PortName", "PortSim");
            AddAsParameter("RuntimeFlags", 0);
            AddAsParameter("FWID", "FW Simulator");
            // Both the firmware and the FPGA revision report the version of the executing
            // assembly.
            AddAsParameter("FWRev", Assembly.GetExecutingAssembly().GetName().Version.ToString() );
            AddAsParameter("FPGAID", "FPGA Simulator");
            AddAsParameter("FPGARev", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // One value from GetUnique(6) is shared: InstrumentName is "Simulator-" followed by
            // exactly the text stored as SerialNumber.
            string serial = SystemIdentification.GetUnique(6);
            AddAsParameter("InstrumentName", "Simulator-" + serial);
            AddAsParameter("SerialNumber", serial);
            // Service falls due 180 days after construction, so each new instance gets a later
            // date.
            AddAsParameter("ServiceDue", DateTime.Now + TimeSpan.FromDays(180));
            // Errors starts as an empty string array.
            AddAsParameter("Errors", new string[]{ } );
        }
    }
}
