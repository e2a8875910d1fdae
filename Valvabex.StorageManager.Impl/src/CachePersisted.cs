/*
 * Saves and restores cache objects as compressed XML files, one file per provider ID and runtime
 * type name. Persist stamps the object with the executing assembly's version, serializes it to
 * XML, deflates it and writes the bytes. Recover runs the same steps in reverse, checks version
 * and type name, and attaches the live provider to the result. Both sides build the path with
 * GetFileName, so a cache is found again only when the provider ID, location and type name all
 * match.
 */
using System;
using System.Reflection;
using System.IO;
using Valvabex.Generics;

namespace Valvabex.StorageManager.Impl
{
    public static class CachePersisted
    {
        private static string ThisCacheVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// With location "D:\Data", provider ID "P1" and type Foo the path is
        /// "D:\Data\P1_Foo.cache"; an empty or blank location falls back to the temp folder.
        /// </summary>
        public static string GetFileName (string ProviderID, IStorageProvider Provider, Type PersistedType)
        {
            // Use provider location, or if empty use Temp
            string dir = string.IsNullOrWhiteSpace (Provider.ProviderParameters.Location) ? Path.GetTempPath() : Provider.ProviderParameters.Location;

            // xml data
            return dir + "\\" + ProviderID + "_" + PersistedType.Name + ".cache";
        }

        public static string GetFileName (this ICachePersisted Persisted)
        {
            return GetFileName (Persisted.ProviderID, Persisted.Provider, Persisted.GetType());
        }

        public static TValue Recover<TValue>(string ProviderID, IStorageProvider Provider) where TValue : ICachePersisted
        {
            // Any exception here, from a missing file, unreadable data or a check that throws,
            // returns default(TValue) to the caller instead of propagating.
            try
            {
                var tx = File.ReadAllBytes (GetFileName (ProviderID, Provider, typeof (TValue)));
                var des = Compression.InflateIntoString (tx);
                TValue value = Serialization.FromXML<TValue> (des);

                // Check integrity
                Validations.IsTrue (value.Version == ThisCacheVersion, "Version Failure");
                Validations.IsTrue (typeof (TValue).Name == value.GetType().Name, "Type Failure");

                // Reconnect provider
                value.Provider = Provider;
                value.ProviderID = ProviderID;

                return value;
            }
            catch
            {
                return default(TValue);
            }
        }

        public static void Persist (this ICachePersisted Persisted)
        {
            // Ensure up-to-date
            Persisted.Version = ThisCacheVersion;

            var ser = Serialization.ToXML (Persisted);
            var out_com = Compression.Deflate (ser);
            File.WriteAllBytes (GetFileName (Persisted), out_com);
        }
    }
}
