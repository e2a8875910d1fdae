using System;

using Microsoft.Win32;

namespace Valvabex.Generics.Installers
{
    public static class InstallerExtensions
    {
        internal const string DefaultInstallValueName = "Install.Default";

        /// <summary>
        /// Queues an install to this container.
        /// </summary>
        ///	
        /// <param name="Name">
        /// The name.
        /// </param>
        ///	
        /// <param name="ToQueue">
        /// To queue.
        /// </param>
        public static void QueueInstall(this RegistryKey ToExtend, InstallScript ToQueue, string Name = DefaultInstallValueName)
        {
            // The script is stored packed, under Name, which defaults to Install.Default. An
            // existing value with the same name is overwritten.
            var raw = Installer.Export(ToQueue);
            ToExtend.SetValue(Name, raw);
        }

        /// <summary>
        /// Takes out a request to install. But, only if the installation is successful.
        /// </summary>
        public static void ClearInstall(this RegistryKey ToExtend, string Name = DefaultInstallValueName)
        {
            try
            {
                ToExtend.DeleteValue(Name);
            }
            catch (Exception e)
            {
                // Any failure to delete is rethrown as InvalidOperationException. That includes a
                // value that is already missing.
                throw new InvalidOperationException(string.Format("Failed to clear '{0}' installation hint: {1}", Name, e.Message));
            }
        }
    }
}
