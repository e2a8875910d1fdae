using System;
using System.Diagnostics;
using System.IO;

using Microsoft.Win32;

namespace Valvabex.Generics.Installers
{
    /// <summary>
    /// Connects to certain registry installed standards.
    /// 
    /// <remarks>
    /// Historically speaking, this has been alot of inter-dependance management and change management.
    /// I wanted to clean this up somewhat, from a weakly typed standards. (Actual was a mix of registry and type library scanning)
    /// </remarks>
    /// </summary>
    public static class Installed
    {
        /// <summary>
        /// Probe paths are relative to the platform root. The lowest version among the files that
        /// can be read is reported as the platform version.
        /// </summary>
        private static string[] ProbeFiles = 
        {
            @"Managers\Valvabex.Generics.dll",
            @"Tools\Valvabex.Generics.dll",
            @"Managers\Protocol\Valvabex.Generics.dll",
            @"Managers\Storage\Valvabex.Generics.dll",
            @"Managers\Result\Valvabex.Generics.dll",
            @"Tools\Instrument\Valvabex.Generics.dll",
            @"Instruments\GloMax® Discover\Enabler.InstrumentProxy.dll",
        };

        private static string ProgramFilesX86
        { 
            get 
            { 
                // A 64-bit process, or a 32-bit process running on a 64-bit OS, uses the x86
                // Program Files folder.
                if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))) 
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\";
                }
                
                return Environment.GetEnvironmentVariable("ProgramFiles") + @"\";
            } 
        }
        public static string CommonPlatform
        {
            get
            {
                return LocalRegistry.Valvabex.GetValue("CommonPlatformPath", null) as string;
            }
        }

        public static Version CommonPlatformVersion
        {
            get
            {
                var result = new Version(255, 255, 255, 255);

                //Get version number
                string Value = CommonPlatform;
                // When the registry has no platform path, the default folder under Program Files
                // is probed instead.
                if (string.IsNullOrEmpty(Value))
                    Value = System.IO.Path.Combine(ProgramFilesX86, "Valvabex");

                foreach (string Probe in ProbeFiles)
                {
                    try
                    {
                        var Info = FileVersionInfo.GetVersionInfo(Path.Combine(Value, Probe));
                        var Found = new Version(Info.FileMajorPart, Info.FileMinorPart, Info.FileBuildPart, Info.FilePrivatePart);

                        //WC: (reset) if the version is detected as older than the last
                        if (Found < result)
                            result = Found;
                    }
                    catch
                    {//Not installed or access issue.
                    }
                }

                return result;
            }
        }

        public static bool IsInstalled(this Version Probed)
        {
            //If the version is not at the maximum value, we know its set.
            return Probed != new Version(255, 255, 255, 255);
        }

        /// <summary>
        /// Protocol manager configuration and states.
        /// </summary>
        public static class ProtocolManager
        {
            public static RegistryKey Key
            {
                get
                {
                    return LocalRegistry.OpenOrCreateSubKey(LocalRegistry.Service, "Protocol", LocalRegistry.Access.ReadOnly);
                }
            }

            public static int Port
            {
                get
                {
                    // A missing key gives port 0. A Port value that is not a DWORD makes the cast
                    // throw.
                    return (null != Key) ? (int)Key.GetValue("Port", 0) : 0;
                }
            }
        }

        public static class StorageManager
        {
            public static RegistryKey Key
            {
                get
                {
                    return LocalRegistry.OpenOrCreateSubKey(LocalRegistry.Service, "Storage", LocalRegistry.Access.ReadOnly);
                }
            }

            public static int Port
            {
                get
                {
                    return (null != Key) ? (int)Key.GetValue("Port", 0) : 0;
                }
            }
        }

        public static class ResultManager
        {
            public static RegistryKey Key
            {
                get
                {
                    return LocalRegistry.OpenOrCreateSubKey(LocalRegistry.Service, "Result", LocalRegistry.Access.ReadOnly);
                }
            }

            public static int Port
            {
                get
                {
                    return (null != Key) ? (int)Key.GetValue("Port", 0) : 0;
                }
            }
        }
    }
}
