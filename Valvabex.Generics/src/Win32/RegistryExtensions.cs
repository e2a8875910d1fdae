/*
 * Searches the subkeys under a path for the first one, in GetSubKeyNames order, that holds a named
 * value, and returns that value as a string through the ref argument.
 */
using Microsoft.Win32;

namespace Valvabex.Generics.Win32
{
    public static class RegistryExtensions
    {
        public static bool TryDiscoverFirstUnder(this RegistryKey Container, string Path, string ValueName, ref string ValueUnderFirstSubkey)
        {
            // A non-blank incoming value is treated as already found, so the registry is not read
            // at all.
            if (!string.IsNullOrWhiteSpace(ValueUnderFirstSubkey))
                return true;
            ValueUnderFirstSubkey = null;
            try
            {
                var OpenBase = Container.OpenSubKey(Path);
                if (OpenBase == null)
                    return false;
                if (OpenBase.SubKeyCount == 0)
                    return false;
                // Subkeys that fail to open or lack the value are skipped, and the loop stops at
                // the first non-null value.
                foreach (var SubKeyName in OpenBase.GetSubKeyNames())
                {
                    var Sub1 = OpenBase.OpenSubKey(SubKeyName);
                    if (Sub1 == null)
                        continue;
                    var Found = Sub1.GetValue(ValueName, null);
                    ValueUnderFirstSubkey = Found == null ? null : Found.ToString();
                    if (ValueUnderFirstSubkey != null)
                        break;
                }
            }
            catch { }
            // Exceptions are swallowed, so true means only that some value was stored before any
            // failure.
            return ValueUnderFirstSubkey != null;
        }
    }
}
