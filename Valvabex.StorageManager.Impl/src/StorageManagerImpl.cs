/*
 * Implements the storage manager service as a WCF session object and delegates each operation to
 * an IStorageProvider held in Storage. Configuration is loaded and validated once per type; each
 * session then creates its provider from the StorageProvider setting and may switch it when
 * VolumeName is set. Every operation follows the same steps: build a ServiceIdentity, log, lock
 * Storage, run the access checks, call the provider, and pass any exception to FaultExceptions.
 * Write operations also call Storage.PersistState in a finally block, so state is persisted even
 * when they fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Exceptions;
using Valvabex.Metadata;
using Valvabex.Security;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Implementation of IStorageManager; this is the main workhorse collaborating with IStorageProvider
    /// It uses ServiceIdentity, in which the activated endpoint credentials are relevant
    /// </summary>
    [ServiceBehavior (ConcurrencyMode=ConcurrencyMode.Multiple, InstanceContextMode=InstanceContextMode.PerSession)]
    [Audited]
    public class StorageManagerImpl : IStorageManager, IStorageManagerPublic, IStorageManagerAtomic, IStorageVolumeManager, IIdentifiable
    {
        /// <summary>
        /// Runs once, before the type is first used, so every session shares this Config.
        /// Rethrowing makes the type initializer fail, and the type cannot be used after that.
        /// </summary>
        static StorageManagerImpl ()
        {
            Logger = Log.Initialize();

            // The constructor already adds the AutoImportPath default, so the default is in place
            // before the application settings are read into Config.
            Config = new StorageManagerConfig();

            try
            {
                // Retrieve configuration from application settings
                Configuration.Retrieve (Config);

                // Validate config property integrity
                Config.Validate();

                // Log configured settings
                Logger.Info ("Storage Manager Initialized; Configured with: " + Config.ToString());
            }
            catch (Exception e)
            {
                Logger.Error ("Initialization failure", e);
                throw;
            }
        }

        /// <summary>
        /// With InstanceContextMode.PerSession, one instance and one provider exist per client
        /// session. The provider name may have been changed from Hybrid to FileIO or LiteDB when
        /// Config was validated.
        /// </summary>
        public StorageManagerImpl ()
        {
            try
            {
                // Attempt to initialize Storage based on the active storage provider
                Storage = StorageProviderFactory.GetStorageProvider (Config["StorageProvider"].AsString);

                // Validations
                AssertActiveStorageProvider();
            }
            catch (Exception e)
            {
                // Assumption is that this is being used in a WCF setting, that handles .NET exceptions specially; 
                // therefore, rethrow any exception
                FaultExceptions.LogAndThrowAsFault (Logger, e);
            }
        }

        /// <summary>
        /// The ID is the class's type GUID, so every instance reports the same value.
        /// </summary>
        public Guid ID { get { return this.GetType().GUID; } }

        /// <summary>
        /// The logger is static and is set in the static constructor, so all sessions write to it.
        /// </summary>
        internal static log4net.ILog Logger;

        /// <summary>
        /// Gets or sets storage volume name
        /// </summary>
        public string VolumeName
        {
            get { return m_StorageVolume; }
            // A name that is not registered for the provider becomes null, which means the default
            // volume. For example, setting "Sales" when it is not registered, while already on the
            // default volume, changes nothing.
            set
            {
                if (value != null)
                {
                    // Get list of volumes
                    var volumes = StorageVolumeFactory.GetVolumes (Storage.Name);
                    if (!volumes.Contains (value))
                    {
                        // Try default 
                        value = null;
                        Logger.DebugFormat ("Desired volume not found - reverting to 'Default'");
                    }
                }

                // The provider is rebuilt only when the volume name really changes, after unknown
                // names have been turned into null.
                if (value != m_StorageVolume)
                {
                    // Attempt to initialize Storage based on the storage volume
                    Storage = StorageProviderFactory.GetStorageProvider (Config["StorageProvider"].AsString, value);

                    // Validations
                    AssertActiveStorageProvider();

                    // The name is stored only after the new provider passes the check, so a
                    // failure leaves the previous name in place. Auto-import then runs for named
                    // volumes only, using the configured AutoImportPath.
                    m_StorageVolume = value;

                    // Try auto-import only for non-default volume
                    if (m_StorageVolume != null) { new StorageManagerAutoImporter (this, Config["AutoImportPath"].AsString); }
                }
            }
        }
        private string m_StorageVolume;

        /// <summary>
        /// Stores this item: validates it, then checks that the write operation is allowed
        /// </summary>
        public void Store (StoredItem ToStore)
        {
            // The item is validated first. Then, while holding the Storage lock, any existing item
            // with the same ID is checked for immutability and type. The caller becomes the owner,
            // and the item is stored. The finally block persists state even when validation fails.
            try
            {
                Validations.NotNull (ToStore, "ToStore");

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Storing '{0}' of type '{1}' by {2}", ToStore.ID, ToStore.TypeName, ClientIdentity.Name);

                ToStore.Validate();

                // Ensure write on the store access
                lock (Storage)
                {
                    // Change enforcement via Configuration
                    bool enforceImmmutability = !Config["DisableImmutableProtection"].AsBoolean;

                    // Verify that the item is 'writable'
                    AssertWriteAccess (ClientIdentity, ToStore, enforceImmmutability);

                    // Store
                    ToStore.Owner = ClientIdentity;
                    // The item reaches the provider only after AssertWriteAccess has passed, so a
                    // denied write leaves the stored data unchanged.
                    Storage.Store (ToStore);
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
            finally { Storage.PersistState(); }
        }

        /// <summary>
        /// Stores these items: check if operation is allowed
        /// </summary>
        public void StoreBatch (StoredItemList ToStoreList)
        {
            // An empty list returns early, but the return is inside the try, so PersistState(true)
            // in the finally block still runs.
            try
            {
                Validations.NotNull (ToStoreList, "ToStoreList");

                // Optimization
                if (ToStoreList.Count == 0) return;

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Storing a collection of {0} items by {1}", ToStoreList.Count, ClientIdentity.Name);
 
                lock (Storage)
                {
                    // Change enforcement via Configuration
                    bool enforceImmmutability = !Config["DisableImmutableProtection"].AsBoolean;

                    // Items are checked one by one before anything is stored, so a single denied
                    // item aborts the whole batch. Owner has already been set on the items checked
                    // before it.
                    foreach (var item in ToStoreList.Values)
                    {
                        // Verify that items are 'writable'
                        AssertWriteAccess (ClientIdentity, item, enforceImmmutability);

                        // Store
                        item.Owner = ClientIdentity;
                    }

                    Storage.StoreBatch (ToStoreList);
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
            finally { Storage.PersistState(true); }
        }

        /// <summary>
        /// Only administrators may import. The package contents go to the provider, then a record
        /// of the package and an audit entry are saved through Store. Lock re-entry on the same
        /// thread lets those nested Store calls take the Storage lock again.
        /// </summary>
        public IdentifiableList ImportPackage (Package ToImport, IdentifiableList IDList = null)
        {
            try
            {
                Validations.NotNull (ToImport, "ToImport");

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Importing a package of {0} items by {1}", ToImport.Items.Count, ClientIdentity.Name);

                lock (Storage)
                {
                    // Only admin can import; enforce
                    AssertAdministrator (ClientIdentity);

                    // Import the package contents
                    var ret = Storage.ImportPackage (ToImport, IDList);

                    // Store the package under its name and version
                    var pkgName = string.Format ("{0} v{1}", ToImport.Name, ToImport.Version);
                    // The ID is derived from the type and the name plus version, for example "Core
                    // v2.1", so importing the same version again writes over the same package
                    // record.
                    var item = new StoredItem (ToImport, StoredItemAttributes.None)
                    {
                        Name = pkgName,
                        ID = GuidFactory.FromString (ToImport.GetType(), pkgName),
                        Owner = ClientIdentity,
                        Tags = new ParameterList()
                    };
                    // Imported holds the number of IDs the provider returned for this import.
                    item.Tags.AddAsParameter ("Imported", ret.Count);
                    item.Tags.AddAsParameter ("Version", ToImport.Version);
                    // Store runs the same write checks as a client call, and Owner is set again to
                    // the same identity.
                    Store (item);

                    // Record an audit for this event in storage
                    var audit = new AuditRecord()
                    {
                        ID = Guid.NewGuid(),
                        Identity = ClientIdentity,
                        Operation = "ImportPackage",
                        Result = AuditItemOperationResult.Pass,
                        Message = string.Format ("Package '{0}' v{1}", ToImport.Name, ToImport.Version)
                    };
                    // The audit record gets a new random ID each time, so every import adds one
                    // more audit item.
                    var itemAudit = new StoredItem (audit, StoredItemAttributes.None) { Name = audit.Message };
                    Store (itemAudit);

                    return ret;
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
            finally { Storage.PersistState(true); }

            // This line is reached only if the catch block finishes without throwing; the language
            // requires every path to return a value.
            return new IdentifiableList();
        }

        /// <summary>
        /// Retrieves the StoredItem specified by ID; check if operation is allowed upon exception thrown, access was denied
        /// </summary>
        public void Retrieve (Guid ID, out StoredItem Retrieved)
        {
            // The out parameter must be assigned on every path, so an empty item is set first.
            Retrieved = new StoredItem();

            try
            {
                Validations.NotEmptyGuid (ID, "ID");

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Retrieving '{0}' by {1} for {2} volume", ID, ClientIdentity.Name, string.IsNullOrEmpty (VolumeName) ? "Default" : VolumeName);

                // Call on the storage instance
                lock (Storage)
                {
                    // Retrieve item
                    Storage.Retrieve (ID, out Retrieved);
                }
            }
            catch (Exception e) 
            {
                // This method logs a warning with the innermost exception message and uses
                // ThrowAsFault, not LogAndThrowAsFault like the other operations.
                Logger.Warn (string.Format ("Failed to retrieve item '{0}': {1}", ID, e.GetInnerMostMessage()));
                FaultExceptions.ThrowAsFault (e); 
            }
        }

        /// <summary>
        /// Retrieves a StoredItemList for the specified input StoredIDList; uses unique ID property for mapping
        /// </summary>
        public void RetrieveBatch (StoredIDList IDList, out StoredItemList RetrievedList)
        {           
            // An empty ID list returns this fresh, empty result without calling the provider.
            RetrievedList = new StoredItemList();
            
            try
            {
                Validations.NotNull (IDList, "IDList");

                // Optimization
                if (IDList.Count == 0) return;

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Retrieving {0} items by {1}", IDList.Count, ClientIdentity.Name);
                // Each requested ID and name is logged at debug level before IDList.Validate runs,
                // so even invalid requests appear in the log.
                foreach (var item in IDList.Values) Logger.DebugFormat ("  {0} {1}", item.ID, item.Name);

                // Validations
                IDList.Validate();

                // Call on the storage instance
                lock (Storage)
                {
                    // Retrieve
                    Storage.RetrieveBatch (IDList, out RetrievedList);
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); } 
        }

        /// <summary>
        /// Enumerates items; check if operation is allowed upon exception thrown, access was denied
        /// </summary>
        public void Enumerate (EnumerationCriteria Criteria, out StoredIDList IDList)
        {
            IDList = new StoredIDList();

            try
            {
                // NotNull returns its argument, so Validate can be chained onto the call.
                Validations.NotNull (Criteria, "Criteria").Validate();

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Enumerating items by {0}, {1}", ClientIdentity.Name, Criteria.ToString());

                // Call on the storage instance
                lock (Storage)
                {
                    // Getting list of matching items
                    Storage.Enumerate (Criteria, out IDList);

                    Logger.DebugFormat ("{0} items found", IDList.Count);
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
        }

        /// <summary>
        /// Removes the StoredItem specified by the ID; check if operation is allowed
        /// </summary>
        public void Remove (Guid ID)
        {
            try
            {
                // Passing Guid.Empty as the type ID skips the type check, so removal is refused
                // only for an existing immutable item.
                Validations.NotEmptyGuid (ID, "ID");

                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Removing '{0}' by {1}", ID, ClientIdentity.Name);

                // Call on the storage instance
                lock (Storage)
                {
                    // Verify that existing item is 'writable', 
                    AssertWriteAccess (ClientIdentity, ID, Guid.Empty, !Config["DisableImmutableProtection"].AsBoolean);

                    // Remove 
                    Storage.Remove (ID);
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
            finally { Storage.PersistState(); }
        }

        /// <summary>
        /// Removes multiple items; silently skips on items not found; check if operation is allowed
        /// </summary>
        public void RemoveBatch (StoredIDList IDList)
        {
            // All IDs are checked before any removal. IDs that do not exist pass
            // AssertWriteAccess, because it checks only items that CheckOn finds.
            try
            {
                Validations.NotNull (IDList, "IDList");

                // Optimization
                if (IDList.Count == 0) return;
               
                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Removing {0} items by {1}", IDList.Count, ClientIdentity.Name);

                lock (Storage)
                {
                    // Verify that items are 'writable'
                    foreach (var itemID in IDList.Keys)
                        AssertWriteAccess (ClientIdentity, itemID, Guid.Empty, !Config["DisableImmutableProtection"].AsBoolean);

                    // Remove items
                    Storage.RemoveBatch (IDList);
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
            finally { Storage.PersistState(true); }
        }

        /// <summary>
        /// The provider fills Info first; the volume list, provider name and location are then set
        /// here from the factory and the provider settings.
        /// </summary>
        public void GetInfo (out StorageInfo Info)
        {
            Info = new StorageInfo();

            try
            {
                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Retrieving storage info by {0}", ClientIdentity.Name);

                lock (Storage)
                {
                    // Derive from current storage properties accessed
                    Storage.GetInfo (out Info);

                    // Other config details
                    Info.Volumes = StorageVolumeFactory.GetVolumes (Storage.Name);
                    Info.StorageProviderName = Storage.Name;
                    Info.StorageProviderLocation = Storage.ProviderParameters.Location;
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
        }

        /// <summary>
        /// Compacts the database file of the current volume; only the LiteDB provider keeps one
        /// </summary>
        public void ShrinkDatabase ()
        {
            // Only the LiteDB provider does anything here; for other providers the method only
            // logs.
            try
            {
                Identity ClientIdentity = new ServiceIdentity();

                Logger.InfoFormat ("Shrinking {0} volume by {1}", Storage.VolumeName, ClientIdentity.Name);

                lock (Storage)
                {
                    if (Storage.Class == StorageProviderName.LiteDB)
                    {
                        // Copied collection by collection into a new file (LiteDB's Rebuild fails under Mono);
                        // each file moves with its write-ahead log "<name>-log<ext>"
                        Func<string, string> logOf = f => System.IO.Path.Combine (System.IO.Path.GetDirectoryName (f), System.IO.Path.GetFileNameWithoutExtension (f) + "-log" + System.IO.Path.GetExtension (f));
                        var connection = new StorageProviderLiteDB (Storage.VolumeName).BuildConnectionString();
                        // The copy uses the same password as the source, so the swapped-in file
                        // opens with the existing connection settings.
                        var compacted = new LiteDB.ConnectionString (connection.Filename + ".shrink") { Password = connection.Password };
                        // Leftover files from an earlier shrink are deleted so that the copy
                        // starts from an empty database.
                        System.IO.File.Delete (compacted.Filename);
                        System.IO.File.Delete (logOf (compacted.Filename));
                        // The size is read before copying so the space freed can be reported
                        // afterwards.
                        var before = new System.IO.FileInfo (connection.Filename).Length;
                        using (var source = new LiteDB.LiteDatabase (connection))
                        using (var target = new LiteDB.LiteDatabase (compacted))
                            foreach (var name in source.GetCollectionNames())
                                target.GetCollection (name).InsertBulk (source.GetCollection (name).FindAll());
                        // Both databases were disposed when the using blocks ended, so their files
                        // can be deleted and moved from here on.
                        System.IO.File.Delete (connection.Filename);
                        System.IO.File.Delete (logOf (connection.Filename));
                        System.IO.File.Move (compacted.Filename, connection.Filename);
                        if (System.IO.File.Exists (logOf (compacted.Filename)))
                            System.IO.File.Move (logOf (compacted.Filename), logOf (connection.Filename));
                        // For example, 10,000,000 bytes before and 6,000,000 after is logged as
                        // "4000000 bytes freed".
                        Logger.InfoFormat ("{0} bytes freed", before - new System.IO.FileInfo (connection.Filename).Length);
                    }
                }
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
        }

        #region IStorageVolumeManager

        /// <summary>
        /// The list comes from StorageVolumeFactory for the current provider name; it is the same
        /// list the VolumeName setter checks against.
        /// </summary>
        public string[] Volumes
        {
            get
            {
                try { return StorageVolumeFactory.GetVolumes (Storage.Name); }
                catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
                // This line is reached only if the catch block finishes without throwing.
                return new string[0];
            }
        }

        /// <summary>
        /// A volume registered here can then be chosen through VolumeName in any session that uses
        /// the same provider name.
        /// </summary>
        public void RegisterVolume (StorageVolumeParameters VolumeParameters)
        {
            try
            {
                Validations.NotNull (VolumeParameters, "VolumeParameters");
                Logger.InfoFormat ("Registering volume '{0}' by {1}", VolumeParameters.Name, new ServiceIdentity().Name);
                StorageVolumeFactory.RegisterVolume (Storage.Name, VolumeParameters.Name);
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
        }

        /// <summary>
        /// After a volume is unregistered, setting VolumeName to that name falls back to the
        /// default volume.
        /// </summary>
        public void UnregisterVolume (StorageVolumeParameters VolumeParameters)
        {
            try
            {
                Validations.NotNull (VolumeParameters, "VolumeParameters");
                Logger.InfoFormat ("Unregistering volume '{0}' by {1}", VolumeParameters.Name, new ServiceIdentity().Name);
                StorageVolumeFactory.UnregisterVolume (Storage.Name, VolumeParameters.Name);
            }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault (Logger, e); }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Gets the active storage provider
        /// </summary>
        internal IStorageProvider Storage;

        /// <summary>
        /// Only items that already exist are checked, so a new ID always passes. An item is refused
        /// when its attributes equal Immutable and enforcement is on, or when a non-empty TypeID
        /// differs from the stored type ID.
        /// </summary>
        private void AssertWriteAccess (Identity ClientIdentity, Guid ID, Guid TypeID, bool EnforceImmutable)
        {
            // Check immutable access
            StoredItemManifest item = new StoredItemManifest();
            // CheckOn fills the manifest only when the item exists.
            if (Storage.CheckOn (ID, out item))
            {                
                // Check immutability     
                if (EnforceImmutable && item.Attributes == StoredItemAttributes.Immutable)
                    throw new SecurityException (string.Format ("Access denied, object ({0}) is immutable", item.Name));

                // Check type conformance
                if (System.Guid.Empty != TypeID && item.TypeID != TypeID)
                    throw new InvalidOperationException (string.Format ("Write operation rejected, type mismatch (expected: {0}, actual: {1})", TypeID, item.TypeID));
            }
        }

        /// <summary>
        /// Wraps the ID-based check so that a denial is logged with the item's type and name;
        /// throw; rethrows the same exception with its original stack.
        /// </summary>
        private void AssertWriteAccess (Identity ClientIdentity, IStoredItem ToStore, bool EnforceImmutable)
        {
            try { AssertWriteAccess (ClientIdentity, ToStore.ID, ToStore.TypeID, EnforceImmutable); }
            catch
            {
                Logger.InfoFormat ("Write access denied for {0} '{1}'", ToStore.TypeName, ToStore.Name);
                throw;
            }
        }

        /// <summary>
        /// The provider factory can return null, so this turns a missing provider into an
        /// exception.
        /// </summary>
        private void AssertActiveStorageProvider()
        {
            if (Storage == null)
                throw new InvalidOperationException ("Storage provider failed to initialize");
        }

        /// <summary>
        /// Administrator checks are on unless the optional DisableAdminProtection setting is
        /// present and true. For example, DisableAdminProtection=false or an absent setting still
        /// requires a local administrator.
        /// </summary>
        private void AssertAdministrator (Identity ClientIdentity)
        {
            bool enforceAdministratorOnly = true;

            // Override exists
            if (Config.ContainsKey ("DisableAdminProtection"))
                enforceAdministratorOnly = !Config["DisableAdminProtection"].AsBoolean;

            if (enforceAdministratorOnly)
                Validations.IsTrue (SecurityUtils.IsLocalAdministrator (ClientIdentity), "Access denied");
        }

        /// <summary>
        /// This configuration is static and is set up once by the static constructor; every session
        /// reads it.
        /// </summary>
        internal static StorageManagerConfig Config;

        #endregion
    }
}
