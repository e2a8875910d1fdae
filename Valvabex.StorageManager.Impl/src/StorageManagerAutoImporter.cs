/*
 * Imports package files that are dropped into a per-volume folder, such as "C:\Imports\<Volume>",
 * into a storage manager. Construction runs the whole import at once, and any error is logged, not
 * thrown. AutoImport finds the files and calls TryImport for each one. A static per-volume
 * timestamp table is shared by all instances, so a volume is scanned at most once an hour no
 * matter how many importers are created.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Automatic import of packages tied to Providers
    /// </summary>
    public class StorageManagerAutoImporter : INameable
    {
        public const string DEFAULT_PATH = "C:\\Imports";

        /// <summary>
        /// The import runs inside the constructor, so callers only have to create the object;
        /// nothing else needs to be called afterwards.
        /// </summary>
        public StorageManagerAutoImporter (IStorageManager Host, string Path = DEFAULT_PATH, string Filter = "*.package")
        {
            try
            {
                // Auto-import: C:\Imports\<Volume>
                using (Validations.NotAlreadyClaimed (this))
                    AutoImport (Host, Path, Filter);
            }
            catch (Exception e) { m_Logger.ErrorFormat ("AutoImport failure: '{0}'", e.Message); }
        }

        /// <summary>
        /// A package is first read without a volume and read again with the volume only if that
        /// first read throws. The file is deleted only after ImportPackage succeeds, so a file that
        /// fails to import stays in the folder for the next scan.
        /// </summary>
        protected virtual void TryImport (IStorageManager Host, string Filename, string Volume)
        {
            lock (this)
            {
                try
                {
                    Package pkg = null;
                    try
                    {
                        // Attempt using no volume
                        pkg = Package.FromFile (Filename);
                    }
                    catch
                    {
                        // try again with specified volume
                        pkg = Package.FromFile (Filename, Volume);
                    }

                    // Import it
                    Host.ImportPackage (pkg);

                    // Finished
                    File.Delete (Filename);
                    m_Logger.DebugFormat ("'{0}' imported successfully", Filename);
                }
                catch (Exception e) { m_Logger.WarnFormat ("Import failure for '{0}': {1}", Filename, e.Message); }
            }
        }

        /// <summary>
        /// lock (this) only serializes calls on this one instance; the state that instances share
        /// is the static dictionary, which is guarded by its own lock.
        /// </summary>
        protected virtual void AutoImport (IStorageManager Host, string Path, string Filter)
        {
            lock (this)
            {
                // Check time limit
                DateTime lastImported;
                // With a last import at 10:00 UTC, a scan at 10:30 returns at once and a scan at
                // 11:05 goes ahead.
                lock (m_LastImportedByVolume)
                    if (m_LastImportedByVolume.TryGetValue (Host.VolumeName, out lastImported) && DateTime.UtcNow - lastImported < TimeSpan.FromHours (1))
                        return;

                // Check if host volume has a corresponding folder
                var autoImportVolumePath = System.IO.Path.Combine (Path, Host.VolumeName);
                if (!Directory.Exists (autoImportVolumePath))
                    return;

                // Any packages to import?
                var files = Directory.GetFiles (autoImportVolumePath, Filter, SearchOption.TopDirectoryOnly);
                if (files.Length == 0)
                    return;

                // Attempt to import
                m_Logger.DebugFormat ("Auto-importing {0} packages from '{1}' to volume '{2}'", files.Length, Path, Host.VolumeName);
                // TryImport catches its own errors, so one bad package does not stop the loop, and
                // the timestamp below is still recorded.
                foreach (var f in files) TryImport (Host, f, Host.VolumeName);

                // Success
                m_LastImported = DateTime.UtcNow;
                // The timestamp is written only when the folder exists and holds matching files,
                // so an empty or missing folder does not start the one-hour wait.
                lock (m_LastImportedByVolume)
                    m_LastImportedByVolume[Host.VolumeName] = m_LastImported;
            }
        }

        public string Name
        {
            get { return this.GetType().FullName; }
        }

        #region Privates

        private static DateTime m_LastImported = DateTime.MinValue;

        /// <summary>
        /// This dictionary is static, so it keeps the last import time for each volume name across
        /// all importer instances in the process.
        /// </summary>
        private static readonly Dictionary<string, DateTime> m_LastImportedByVolume = new Dictionary<string, DateTime> ();

        private log4net.ILog m_Logger = Log.Initialize();

        #endregion
    }
}
