/*
 * Moves manifest caches between memory and disk. TryPersist and TryRecover write and read the
 * whole ManifestCacheByName as one manifest.cache file, locking on this type so the two don't
 * overlap within the process. TryImportFiles rebuilds a cache by scanning volume subdirectories
 * and turning each matching file into a manifest. TryIndexStorageFiles does this from full stored
 * items and TryImportManifestFiles from manifest files. TypeDirectory and Query build ID lists
 * from one volume's cache.
 */
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using System;
using System.IO;
using System.Linq;

namespace Valvabex.StorageManager.Contracts
{
    public static class ManifestCacheExtensions
    {
        /// <summary>
        /// Returns false without writing when the cache is null, the path is empty or the directory
        /// is absent. Errors from serialization are not caught here.
        /// </summary>
        public static bool TryPersist(this ManifestCacheByName ToPersist, string Path)
        {
            if (ToPersist == null)
            {
                return false;
            }

            if(String.IsNullOrEmpty(Path))
            {
                return false;
            }

            if(!Directory.Exists(Path))
            {
                return false;
            }

            string cacheFile = System.IO.Path.Combine(Path, "manifest.cache");
            ILog logger = Log.Initialize();

            lock(typeof(ManifestCacheExtensions))
            {
                Serialization.ToFile(cacheFile, ToPersist);
                logger.Debug("Cache persisted");
            }
            
            return true;
        }

        public static bool TryRecover(this string Path, out ManifestCacheByName Recovered)
        {
            // On the early false returns Recovered is an empty cache. A null from FromFile is
            // passed through and reported as false.
            Recovered = new ManifestCacheByName();

            if (String.IsNullOrEmpty(Path))
            {
                return false;
            }
            
            string cacheFile = System.IO.Path.Combine( Path, "manifest.cache");

            if (!File.Exists(cacheFile))
            {
                return false;
            }

            lock(typeof(ManifestCacheExtensions))
            {
                Recovered = Serialization.FromFile<ManifestCacheByName>(cacheFile);
            }

            return (Recovered != null);
        }

        public static bool TryImportFiles(
            this string Path, 
            out ManifestCacheByName Imported, 
            Func<string, StoredItemManifest> ImportManifest, 
            string VolumePattern = "Storage*", 
            string FilePattern = "*.m")
        {
            Imported = new ManifestCacheByName();

            if (String.IsNullOrEmpty(Path))
            {
                return false;
            }

            ILog logger = Log.Initialize();
            foreach (string volumePath in Directory.GetDirectories(Path, VolumePattern, SearchOption.TopDirectoryOnly))
            {
                // The volume name is the text after the last dot of the directory name. For
                // example, "Storage.Alpha" gives "Alpha", and a name with no dot gives an empty
                // string.
                string volumeName = System.IO.Path.GetExtension(volumePath).Trim(new char[] { '.' });
                // Files from the volume's whole subtree are processed on 8 threads that share one
                // Imported object. Their concurrent updates go through the locks in
                // ManifestCacheByName and ManifestCache.
                new LoadBalancedProcessor<string, ManifestCacheByName>(Directory.GetFiles(volumePath, FilePattern, SearchOption.AllDirectories))
                {
                    ThreadCount = 8,
                    ProcessContext = Imported
                }.Process
                (
                    (filename, cache) =>
                    {
                        // A file that fails to load or add is logged and skipped, so one bad file
                        // doesn't abort the import.
                        try
                        {
                            StoredItemManifest manifest = ImportManifest(filename);
                            cache[volumeName].Add(manifest);
                        }
                        catch (Exception ex)
                        {
                            logger.Warn("Failed to import '" + filename + "', ignored", ex);
                        }
                    }
                );
            }

            // Returns true even when no volume directory matched.
            return true;
        }

        public static bool TryIndexStorageFiles(
            this string Path,
            out ManifestCacheByName Imported,
            string VolumePattern = "Storage*")
        {
            // Each .gz file is read as a full StoredItem and its manifest is derived, so the cache
            // is rebuilt from the data files themselves.
            return TryImportFiles(Path, out Imported,
                                        (filename) => new StoredItemManifest(Serialization.FromFile<StoredItem>(filename)),
                                        VolumePattern,
                                        "*.gz");
        }

        public static bool TryImportManifestFiles(
            this string Path,
            out ManifestCacheByName Imported,
            string VolumePattern = "Storage*")
        {
            return TryImportFiles(Path, out Imported,
                                        (filename) => Serialization.FromFile<StoredItemManifest>(filename),
                                        VolumePattern,
                                        "*.m");

        }

        public static StoredIDList TypeDirectory(this ManifestCache Cache)
        {
            StoredIDList list = new StoredIDList();

            // Groups manifests by TypeID and keeps the first of each group, giving one entry per
            // distinct type, named by TypeName and identified by TypeID.
            foreach (var item in Cache.AllItems.GroupBy(type => type.TypeID).Select(found => found.First()))
            {
                list.Add(new StoredID(item.TypeName) { ID = item.TypeID });
            }

            return list;
        }

        public static StoredIDList Query(this ManifestCache Cache, EnumerationCriteria Criteria)
        {
            StoredIDList list = new StoredIDList();

            // Filters a snapshot taken by AllItems. Each match becomes a StoredID with the
            // manifest's name, ID and Tags.
            foreach(var found in Cache.AllItems.Where(p => Criteria.Matches(p)))
            {
                list.Add(new StoredID(found.Name) { ID = found.ID, Tags = found.Tags });
            }

            return list;
        }
    }
}
