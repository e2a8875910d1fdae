/*
 * Stores each item as a serialized file with a ".m" manifest file beside it, under a folder built
 * from a special-folder root, a relative folder name and an optional volume suffix. Setup must run
 * BuildStoragePaths before the path-based operations can work; until then StorageFolderData is
 * null and Enumerate returns an empty list. An audit record has its own file, named after the
 * item's Guid with its last four hex digits replaced by "ffff". Initialize runs FileIndexer once
 * to build the StorageInfo type directory. When a QueryCache is configured, the indexer also seeds
 * the cache with one ID list per type name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Collections;
using Valvabex.Generics.Extensions;
using Valvabex.StorageManager.Contracts;
using log4net;

namespace Valvabex.StorageManager.Impl {
	internal static class StorageProviderFileSystemExtension {
		/// <summary>
		/// The lowercased file name without its extension is passed to Right(4, ...) and compared
		/// with "ffff", the suffix that AsAuditGuid writes.
		/// </summary>
		internal static bool IsAuditRecord(this string FilePath) {
			return Path.GetFileNameWithoutExtension(FilePath).ToLower().Right(4, string.Empty) == "ffff";
		}
		internal static Guid AsAuditGuid(this Guid ItemID) {
			// With the default "D" format the string is 36 characters, so "…-123456789abc" becomes
			// "…-12345678ffff".
			var auditGuid = ItemID.ToString();
			auditGuid = auditGuid.Substring(0, auditGuid.Length - 4) + "ffff";
			return new Guid(auditGuid);
		}
		internal static string GetManifestFilename(this string FilePath) {
			// Replaces the extension only, so "dir\item.ext" becomes "dir\item.m", next to the
			// item file.
			return Path.ChangeExtension(FilePath, "m");
		}
	}
	[Generics.Attributes.Contains(Key = "StorageSpecialFolder", Type = typeof(string))]
	[Generics.Attributes.Contains(Key = "StorageFolder", Type = typeof(string))]
	[Generics.Attributes.Contains(Key = "StorageFolderFlushedOnInstallation", Type = typeof(bool), Optional = true)]
	internal class StorageProviderFileSystemConfig : StorageProviderParameters {
		/// <summary>
		/// Returns the folder from the parameters, which BuildStoragePaths overwrites with the
		/// resolved full path.
		/// </summary>
		public override string Location {
			get { 
				return this["StorageFolder"].AsString;
			}
		}
	}
	/// <summary>
	/// A class for the storage of data items on the local hard drive. 
	/// </summary>
	/// <remarks>
	/// Also offers indexing services to enable fast query of data.
	/// </remarks>
	internal class StorageProviderFileSystem : StorageProvider<StorageProviderFileSystemConfig> {
		#region - Members - 
		private StorageInfo m_StorageInfo;
		private static ILog m_Log = Log.Initialize();
		#endregion

		#region - Constructors - 
		/// <summary>
		/// When false, indexing waits until Initialize is called explicitly.
		/// </summary>
		public StorageProviderFileSystem(bool AutoInitialize = true) {
			if (AutoInitialize) {
				Initialize();
			}
		}
		#endregion

		#region - IStorageProvider -
		public override void Setup(IParameters Configuration = null) {
			// A null argument falls back to the provider's own parameters.
			if (Configuration == null) {
				Configuration = ProviderParameters;
			}
			m_Log.InfoFormat("Setup with '{0}'", Configuration);
			BuildStoragePaths(Configuration);
		}
		/// <summary>
		/// IndexAll returns at once if m_StorageInfo is already set, so only the first call has any
		/// effect.
		/// </summary>
		public override void Initialize() {
			m_Log.Debug("Initialization pending;");
			IndexAll(ProviderParameters);
		}
		#endregion

		#region - Paths - 
		internal void BuildStoragePaths(IParameters initParameters) {
			string initSpecialFolderName = initParameters["StorageSpecialFolder"].AsString;
			string initFolderName = initParameters["StorageFolder"].AsString;

			Environment.SpecialFolder initSpecialFolder;
			// Enum.TryParse is case-sensitive here, so the name must match an
			// Environment.SpecialFolder member exactly, for example "CommonApplicationData".
			Validations.IsTrue(Enum.TryParse(initSpecialFolderName, out initSpecialFolder), "Invalid SpecialFolder: " + initSpecialFolderName);
			
			string root = Environment.GetFolderPath(initSpecialFolder);

			Validations.IsTrue(!Path.IsPathRooted(initFolderName), "StorageFolder cannot be rooted");
			// The volume suffix keeps volumes in separate folders: "Store" with volume "V1"
			// becomes "Store.V1".
			if (!string.IsNullOrWhiteSpace(VolumeName)) {
				initFolderName += "." + VolumeName;
			}

			string destFolder = string.Format("{0}\\{1}", root, initFolderName);
			// Item files are addressed from StorageFolder, while indexing and enumeration scan
			// only the DataFolder subfolder.
			string destFolderData = string.Format("{0}\\{1}\\{2}", root, initFolderName, StoredExtensions.DataFolder);

			StorageFolder = Path.GetFullPath(destFolder);
			StorageFolderData = Path.GetFullPath(destFolderData);

			// The resolved path is written into ProviderParameters even when a different
			// Configuration was passed in.
			ProviderParameters.AddAsParameter("StorageFolder", StorageFolder);
		}
		internal string StorageFolder { get; private set; }
		internal string StorageFolderData { get; private set; }
		protected string BuildStoredItemFilePath(Guid id) {
			return id.GetLocalReference(this.StorageFolder);
		}
		protected string BuildStoredItemFilePath(IStoredItem ToStore) {
			var id = ToStore.ID;
			// An audit copy gets the audit Guid, so it never overwrites the plain item's file.
			if (ToStore.IsAudit()) {
				id = id.AsAuditGuid();
			}
			return BuildStoredItemFilePath(id);
		}
		internal void EnsureFolderExists(string filePath) {
			string dirPath = Path.GetDirectoryName(filePath);
			if (!Directory.Exists(dirPath)) {
				Directory.CreateDirectory(dirPath);
			}
		}
		#endregion

		#region - Commands - 
		public override void Store(StoredItem toStore) {
			Validations.NotNull(toStore, "toStore");
			string filePath = BuildStoredItemFilePath(toStore);
			// Steps run in order: create the folder, tag the local path, write the item, write the
			// manifest, then record the type. A failure after the item is written leaves no
			// manifest; CheckOn rebuilds a missing manifest.
			try {
				EnsureFolderExists(filePath);

				// Only reproducible items carry their local file path as a tag.
				if (toStore.Attributes.HasFlag(StoredItemAttributes.Reproducible)) {
					toStore.Tags.AddOrReplace(new Parameter() { Name = StoredID.TagNameLocalRef, Value = filePath });
				}

				Serialization.ToFile(filePath, toStore, null);

				var manifest = new StoredItemManifest(toStore);
				Serialization.ToFile(filePath.GetManifestFilename(), manifest, null);
				
				this.m_StorageInfo.TryRegisterTypeFor(toStore);
			} catch (Exception ex) {
				throw new InvalidOperationException("Store failed", ex);
			}
		}
		#endregion
		#region - Queries - 
		public override void Retrieve(Guid id, out StoredItem retrieved) {
			Validations.NotEmptyGuid(id, "Empty guid not allowed");
			try {
				string filePath = this.BuildStoredItemFilePath(id);
				// When the plain file is missing the audit path is read instead; if that fails
				// too, the read error is wrapped with the record ID.
				if (!File.Exists(filePath)) {
					// try audit
					filePath = this.BuildStoredItemFilePath(id.AsAuditGuid());
				}
				retrieved = Serialization.FromFile<StoredItem>(filePath, null);
			} catch (Exception ex) {
				throw new InvalidOperationException(string.Format("Retrieve failed for record '{0}'", id.ToString()), ex);
			}
		}
		/// <summary>
		/// Retrieves a list of the items found, given the provided criteria.
		/// </summary>
		/// <param name="criteria"></param>
		/// <param name="idList"></param>
		public override void Enumerate(EnumerationCriteria criteria, out StoredIDList idList) {
			Validations.NotNull(criteria, "criteria");
			idList = new StoredIDList();
			// If the paths were never built, the result is an empty list rather than an error.
			if (StorageFolderData == null) {
				return;
			}
			try {
				idList = new StoredIDList();
				EnumerateAll(criteria, idList);
			} catch (Exception ex) {
				throw new InvalidOperationException("Enumerate failed", ex);
			}
		}

		/// <summary>
		/// Refreshes the indexes on disk (meta data).
		/// </summary>
		void IndexAll(IParameters InitParameters) {
			// Indexing happens at most once per instance. If the data folder does not exist, the
			// empty type list created here is kept.
			if (m_StorageInfo != null) {
				return;
			}
			m_Log.InfoFormat("Indexing '{0}'...", StorageFolderData);

			m_StorageInfo = new StorageInfo() {
				Types = new StoredIDList()
			};
			lock (m_StorageInfo) {
				if (!Directory.Exists(StorageFolderData)) {
					return;
				}

				var processor = new FileIndexer(InitParameters, StorageFolderData);
				m_StorageInfo = processor.Index();
			}
			m_Log.Info("All indexes refreshed;");
		}
		#endregion

		#region - Helpers - 
		void EnumerateAll(EnumerationCriteria criteria, StoredIDList idList) {
			string filter = string.Format("*{0}", StoredExtensions.FileExtension);
			// Each file matching the stored-item extension is deserialized. Items for which Filter
			// returns true are skipped, and the rest are added with their tags. The lock keeps the
			// Adds on idList serialized.
			new FileProcessor(StorageFolderData, filter, true).Process((filePath, context) => {
				var item = Serialization.FromFile<StoredItem>(filePath, null);
				if (Filter(item, criteria)) {
					return;
				}
				lock(idList) {
					idList.Add(new StoredID() {
						ID = item.ID,
						Name = item.Name,
						Tags = item.Tags
					});
				}
			});
		}
		#endregion

		#region - Commandments - 
		/// <summary>
		/// Removes a stored item from this provider's storage.
		/// </summary>
		/// <param name="id">The identifier of the stored item to be removed.</param>
		public override void Remove(Guid id) {
			Validations.NotEmptyGuid(id, "Empty guid not allowed");
			// Only the plain-ID file and its manifest are deleted; an audit file stays. Missing
			// files are not an error.
			var filePath = BuildStoredItemFilePath(id);
			try {
				if (File.Exists(filePath)) {
					File.Delete(filePath);
				}
				var manifest = filePath.GetManifestFilename();
				if (File.Exists(manifest)) {
					File.Delete(manifest);
				}
			} catch (Exception ex) {
				throw new InvalidOperationException("Remove failed", ex);
			}
		}
		public override bool CheckOn(Guid ID, out StoredItemManifest Manifest) {
			Validations.NotEmptyGuid(ID, "Empty guid not allowed");
			Manifest = new StoredItemManifest() {
				TypeID = Guid.Empty,
				ParentID = Guid.Empty,
				Owner = null,
				Attributes = StoredItemAttributes.None
			};
			try {
				var filePath = BuildStoredItemFilePath(ID);
				// Only the plain-ID path is checked. On a miss the default manifest, with empty
				// IDs and no attributes, is returned together with false.
				if (!File.Exists(filePath)) {
					return false;
				}
				// retrieve manifest file
				StoredItem entry;
				var manifestFilePath = filePath.GetManifestFilename();
				// A missing or unreadable manifest is rebuilt from the full item and written back,
				// so later calls read it directly.
				try {
					if (!File.Exists(manifestFilePath)) {
						throw new FileNotFoundException(manifestFilePath);
					}
					Manifest = Serialization.FromFile<StoredItemManifest>(manifestFilePath, null);
				} catch {
					Retrieve(ID, out entry);
					Manifest = new StoredItemManifest(entry);
					Serialization.ToFile(manifestFilePath, Manifest, null);
				}
				return true;
			} catch (Exception ex) {
				throw new InvalidOperationException("CheckOn failed", ex);
			}
		}
		public override void GetInfo(out StorageInfo info) {
			// The indexer's StorageInfo instance itself is returned, not a copy.
			info = m_StorageInfo;
		}
		#endregion

		#region - Identity - 
		#region - Members - 
		public override StorageProviderName Class { get { return StorageProviderName.FileIO; } }
		#endregion
		#region - Indexing - 
		/// <summary>
		/// A class for enumerating the essential information required for all persisted types found within a folder structure.
		/// </summary>
		/// <remarks>
		/// Assists in avoiding perception delays when data first requested from volumes of data.
		/// </remarks>
		private class FileIndexer {
			#region - Members - 
			public string DataPath { get; private set; }
			public QueryCache Cache { get; private set; }
			private StorageInfo m_StorageInfo;
			/// <summary>
			/// Set from the "DisableIndexing" parameter. When true, Index skips the disk scan and
			/// takes the type directory from the QueryCache.
			/// </summary>
			private bool m_PreIndexed;
			private Dictionary<string, StoredIDList> m_ItemsByTypeName = new Dictionary<string, StoredIDList>();
			private List<System.Threading.Tasks.Task> m_Tasks = new List<System.Threading.Tasks.Task>();
			#endregion

			#region - Constructors - 
			/// <summary>
			/// Create a file indexer.
			/// </summary>
			/// <param name="SourcePath">The specific path in which to start looking for files matching the *.gz pattern.</param>
			public FileIndexer(IParameters InitParameters, string SourcePath) {
				this.DataPath = SourcePath.NotNullNorEmpty("Source");
				IParameter param;
				if (InitParameters.TryGetValue("QueryCache", out param)) {
					this.Cache = param.AsTypeOf<QueryCache>();
				}
				if (InitParameters.TryGetValue("DisableIndexing", out param)) {
					this.m_PreIndexed = param.AsBoolean;
				}
			}
			#endregion

			#region - Query - 
			/// <summary>
			/// Fetch a collection of information relating to indexed storable classes found within a specific folder.
			/// </summary>
			/// <returns>A collection of TypeInfo that includes the essential metadata about serializable classes kept inside</returns>
			public StorageInfo Index() {
				// The result is built once; later calls return the same StorageInfo.
				if (m_StorageInfo != null) {
					return this.m_StorageInfo;
				}
				m_StorageInfo = new StorageInfo() {
					Types = new StoredIDList()
				};
				lock (m_StorageInfo) {
					if (!this.m_PreIndexed) {
						Validations.IsTrue(Directory.Exists(this.DataPath), string.Format("Invalid path '{0}'", this.DataPath));

						#region - Find All Serializable Files from disk -
						string filter = string.Format("*{0}", StoredExtensions.FileExtension);
						m_ItemsByTypeName = new Dictionary<string, StoredIDList>();
						new FileProcessor(DataPath, filter, true).Process((filePath, context) => {
							var item = Serialization.FromFile<StoredItem>(filePath, null);
							// A type is added the first time its TypeID appears, and a
							// per-type-name ID list is created alongside it. Item IDs are
							// collected only when a cache will consume them.
							lock(m_ItemsByTypeName) {
								if (!m_StorageInfo.Types.ContainsKey(item.TypeID)) {
									m_StorageInfo.Types.Add(new StoredID(item.TypeName) {
										ID = item.TypeID
									});
									m_ItemsByTypeName.Add(item.TypeName, new StoredIDList());
								}
								if (this.Cache != null) {
									m_ItemsByTypeName[item.TypeName].Add(new StoredID() {
										ID = item.ID,
										Name = item.Name,
										Tags = item.Tags
									});
								}
							}
						});

						if (this.Cache != null) {
							StorageProviderFileSystem.m_Log.Info("Populating cache pre-fetched queries:");
							// Each type name becomes an EnumerationCriteria whose cached answer is
							// the collected ID list, so the first query per type needs no disk
							// scan.
							foreach (KeyValuePair<string, StoredIDList> bundle in m_ItemsByTypeName) {
								var criteria = new EnumerationCriteria(bundle.Key);
								this.Cache.Cache(criteria, bundle.Value);
								StorageProviderFileSystem.m_Log.InfoFormat("{0} {1} item(s)", bundle.Value.Count, bundle.Key);
							}
							this.Cache.TypeDirectory = m_StorageInfo.Types;
						}

						#endregion
					} else {
						// query cache contains type directory
						this.m_StorageInfo = new StorageInfo(this.Cache.TypeDirectory);
					}
				}

				StorageProviderFileSystem.m_Log.Info("Indexing complete;");
				return this.m_StorageInfo;
			}
			#endregion
		}
		#endregion
		#endregion
	}
}
