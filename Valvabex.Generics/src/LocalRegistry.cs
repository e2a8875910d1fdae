using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;

namespace Valvabex.Generics
{
    /// <summary>
    /// Local machine registry access through group extentions
    /// </summary>
    public static class LocalRegistry
    {
        public enum Access
        {
            /// <summary>
            /// Open only, access denied if failure
            /// </summary>
            ReadOnly,
            /// <summary>
            /// Open with write access, else read access, create if missing
            /// </summary>
            ReadWriteOptional,
            /// <summary>
            /// Open with write access, else access denied
            /// </summary>
            ReadWriteMandatory,
        }

        #region Extentions

        static RegistryKey m_Valvabex;
        static RegistryKey m_Valvabex_Settings;
        static RegistryKey m_Valvabex_Installs;
        static RegistryKey m_Valvabex_Tools;

        /// <summary>
        /// Set a value by assigning the value to a name equal the type name
        /// </summary>
        /// <param name="Value">Provided value</param>
        public static void SetValue(this RegistryKey Extended, object Value)
        {
            Validations.NotNull(Value, "Value");
            Extended.SetValue(Value.GetType().Name, Value);
        }

        /// <summary>
        /// Open or create sub key with mandatory or optional write access
        /// </summary>
        /// <param name="Name">Sub key name</param>
        /// <param name="OpenWith">Access mode</param>
        public static RegistryKey OpenOrCreateSubKey(this RegistryKey Extended, string Name, Access OpenWith = Access.ReadWriteOptional)
        {
            RegistryKey Found = null;
            try
            { Found = Extended.OpenSubKey(Name, OpenWith == Access.ReadWriteMandatory || OpenWith == Access.ReadWriteOptional); }
            catch
            {
                if (Found == null)
                {
                    if (OpenWith == Access.ReadWriteOptional)
                        Found = Extended.OpenSubKey(Name, false);
                    Validations.NotNull(Found, string.Format("Access Denied for '{0}'", Name));
                }
            }
            if ((Found == null) && (OpenWith != Access.ReadOnly))
                Found = Extended.CreateSubKey(Name);
            return Found;
        }

        /// <summary>
        /// Open a registry key path, opens in RO mode
        /// </summary>
        /// <param name="Path">Path to value</param>
        /// <returns>Located value or null if failed</returns>
        public static object GetValueByPath(this RegistryKey Extended, string Path)
        {
            var Tokens = Path.Split('\\');
            var Name = Tokens.Last();
            var Reconstructed = new StringBuilder();
            for (int i = 0; i < Tokens.Length - 1; i++)
                Reconstructed.AppendFormat("{0}\\", Tokens[i]);
            var Open = Extended.OpenSubKey(Reconstructed.ToString());
            return Open == null ? null : Open.GetValue(Name, null);
        }
        #endregion

        #region Defaults

        static LocalRegistry()
        {
            try
            { m_Valvabex = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenOrCreateSubKey(@"Software\Valvabex"); }
            catch { }
        }

        /// <summary>
        /// Location of Valvabex hive
        /// </summary>
        public static RegistryKey Valvabex
        {
            get { return Validations.NotNull(m_Valvabex, "Registry access failure"); }
        }

        /// <summary>
        /// Location of Automator's service keys
        /// </summary>
        public static RegistryKey Service
        {
            get
            {
                if (m_Valvabex_Settings == null)
                    m_Valvabex_Settings = Valvabex.OpenOrCreateSubKey("Services");
                return m_Valvabex_Settings;
            }
        }

        /// <summary>
        /// Root registry key of provided Automator installations, fails if write access cannot be obtained
        /// </summary>
        public static RegistryKey Install
        {
            get
            {
                if (m_Valvabex_Installs == null)
                    m_Valvabex_Installs = Valvabex.OpenOrCreateSubKey("Install", Access.ReadWriteMandatory);
                return m_Valvabex_Installs;
            }
        }

        /// <summary>
        /// Root registry key of tool settings
        /// </summary>
        public static RegistryKey Tools
        {
            get
            {
                if (m_Valvabex_Tools == null)
                    m_Valvabex_Tools = Valvabex.OpenOrCreateSubKey("Tools");
                return m_Valvabex_Tools;
            }
        }

        /// <summary>
        /// Collect sub-key defintions for peripheral definitions
        /// </summary>
        public static RegistryKey Peripherals
        {
            get { return Valvabex.OpenOrCreateSubKey("Peripherals", Access.ReadOnly); }
        }

        /// <summary>
        /// Collect sub-key defintions for instrument definitions
        /// </summary>
        public static RegistryKey Instruments
        {
            get { return Valvabex.OpenOrCreateSubKey("Instruments", Access.ReadOnly); }
        }
        #endregion

        #region Defaults for default value keys

        public static class DefaultKeys
        { 
            public static class Tools
            {
                public const string ImageFW = "DefaultImageFW";
                public const string ImageFPGA = "DefaultImageFPGA";
            }
        }
        #endregion
    }
}
