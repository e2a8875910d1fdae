/*
 * Reports whether any WMI Win32_PnPEntity in the given PNPClass has a property whose text equals
 * the device id.
 */
using System;
using System.Management;

namespace Valvabex.Generics.Win32
{
    public class PnPEntityUtil
    {
        public static bool PnPDeviceExists(string pnpClass, string pnpDeviceId)
        {
            // Escapes backslashes and single quotes for the WQL string literal; a null class is
            // searched as an empty string.
            var escapedClass = (pnpClass ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var search = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE PNPClass = '" + escapedClass + "'");
            // Every property is checked, not only the device id, using an ordinal, case-sensitive
            // comparison.
            foreach (var mo in search.Get())
                foreach (var prp in mo.Properties)
                    if (prp.Value != null && prp.Value.ToString().Equals(pnpDeviceId))
                        return true;
            return false;
        }
    }
}
