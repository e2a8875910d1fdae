/*
 * Holds stored items in a static dictionary shared by every instance, so instances registered for
 * different volumes read and write the same data. The constructor runs Setup with the provider's
 * parameters and then Initialize. Every operation locks DataStore, and the shared Info type list
 * records a type entry on each Store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Collections;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager.Impl {
	internal class StorageProviderInMemoryConfig : StorageProviderParameters {
		public override string Location {
			get {
				// Validate runs on each read; there is no storage location, so the value is always
				// empty.
				Validate();
				return string.Empty;
			}
		}
	}
	/// <summary>
	/// A wrapper class around an ThreadSafeDictionary structure that allows for generic storage and retrieval of objects from memory.
	/// </summary>
	internal class StorageProviderInMemory : StorageProvider<StorageProviderInMemoryConfig> {
		#region - Static data storage -
		internal static ThreadSafeDictionary<Guid, StoredItem> DataStore = new ThreadSafeDictionary<Guid, StoredItem>();
		internal static StorageInfo Info = new StorageInfo();
		#endregion

		#region - Constructors - 
		public StorageProviderInMemory() {
			Setup(base.ProviderParameters);
			Initialize();
		}
		#endregion

		#region - Public Methods - 
		public override void Initialize() {
			// The shared type list is created once and kept across instances, so types recorded by
			// earlier stores remain.
			lock (DataStore) {
				if (Info.Types == null) {
					Info.Types = new StoredIDList();
				}
			}
		}
		public override void Store(StoredItem ToStore) {
			lock (DataStore) {
				ToStore.NotNull("ToStore");
				ToStore.ID.NotEmptyGuid("ID");
				// Storing an existing ID replaces the earlier item, so Store acts as an upsert.
				if (DataStore.ContainsKey(ToStore.ID)) {
					DataStore[ToStore.ID] = ToStore;
				} else {
					DataStore.Add(ToStore.ID, ToStore);
				}
				Info.Types.Add(new StoredID(ToStore.TypeName) {
					ID = ToStore.TypeID
				});
			}
		}
		public override void Retrieve(Guid ID, out StoredItem Retrieved) {
			lock (DataStore) {
				Retrieved = new StoredItem();
				ID.NotEmptyGuid("ID");
				// An unknown ID raises ArgumentException rather than returning an empty item.
				if (!DataStore.ContainsKey(ID)) {
					throw new ArgumentException(string.Format("Invalid identifier '{0}'", ID), "ID");
				}
				Retrieved = DataStore[ID];
			}
		}
		public override void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList) {
			lock (DataStore) {
				IDList = new StoredIDList();
				foreach (StoredItem item in DataStore.Values) {
					if (Filter(item, Criteria)) {
						continue;
					}
					// Only ID and Name are copied, unlike the file-system provider, which also
					// copies Tags.
					IDList.Add(new StoredID() {
						ID = item.ID,
						Name = item.Name
					});
				}
			}
		}
		public override void Remove(Guid ID) {
			lock (DataStore) {
				ID.NotEmptyGuid("ID");
				if (!DataStore.ContainsKey(ID)) {
					throw new ArgumentException(string.Format("Invalid identifier '{0}'", ID), "ID");
				}
				StoredIDList dependents;
				// Enumerate takes the same lock again, which works because Monitor locks are
				// reentrant. The item is kept whenever any item matches criteria built from its
				// ID.
				Enumerate(new EnumerationCriteria(ID), out dependents);
				if (dependents.Count > 0) {
					throw new ArgumentException(string.Format("'{0}' has {1} dependent children item(s)", ID, dependents.Count));
				}
				DataStore.Remove(ID);
			}
		}
		public override bool CheckOn(Guid ID, out StoredItemManifest Manifest) {
			lock (DataStore) {
				Manifest = new StoredItemManifest() {
					TypeID = Guid.Empty,
					ParentID = Guid.Empty,
					Owner = null,
					Attributes = StoredItemAttributes.None
				};
				ID.NotEmptyGuid("ID");
				if (!DataStore.ContainsKey(ID)) {
					// On a miss the default manifest, with empty IDs and no attributes, is
					// returned together with false.
					return false;
				}
				Manifest = new StoredItemManifest(DataStore[ID]);
				return true;
			}
		}
		public override void GetInfo(out StorageInfo Info) {
			// The caller receives the result of Clone rather than the shared Info object.
			Info = (StorageInfo)StorageProviderInMemory.Info.Clone();
		}
		#endregion

		#region - Storage Provider Members - 
		public override StorageProviderName Class { get { return StorageProviderName.Memory; } }
		#endregion
	}
}
