using System;
using System.Collections.Generic;
using System.IO;

namespace Valvabex.Generics
{
    /// <summary>
    /// One lock object per name (e.g. per file), so that code locking on the same name in this
    /// process is serialized.
    /// </summary>
    public static class LockRegistry
    {
        private static readonly Dictionary<string, object> m_Locks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The lock object of a name; file names are taken by their full path.</summary>
        public static object Name(string Name)
        {
            Validations.NotNullNorEmpty(Name, "Name");
            string Key = Name;
            try { Key = Path.GetFullPath(Name); } catch { }
            lock (m_Locks)
            {
                object Lock;
                if (!m_Locks.TryGetValue(Key, out Lock))
                    m_Locks.Add(Key, Lock = new object());
                return Lock;
            }
        }
    }

    public static class RegistryKeyExtensions
    {
        /// <summary>Opens the sub key path for writing, creating what is missing.</summary>
        public static Microsoft.Win32.RegistryKey EnsureOpenPath(this Microsoft.Win32.RegistryKey Extended, string Path)
        {
            return Extended.OpenOrCreateSubKey(Path, LocalRegistry.Access.ReadWriteMandatory);
        }
    }
}
