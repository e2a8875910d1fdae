/*
 * Persists StoredItems in a LiteDB database file chosen per volume, with one collection per item
 * type plus side collections that list known types, volumes and the provider's location and name.
 * Every operation rebuilds the connection string (creating the folder if needed), opens the
 * database, does its work and disposes it, so no connection stays open between calls. Items are
 * mapped to and from BsonDocuments by a matched pair of private methods, with tags kept as XML
 * text. Store writes into the collection for the item's TypeID, while lookups by ID alone probe
 * every collection until the first hit. A static StorageInfo shared by all instances collects type
 * registrations and is written back into the database after each store.
 */
using log4net;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;
using Valvabex.Security;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Parameters for the LiteDB provider; Location resolves the database folder under a special
    /// folder named in application settings.
    /// </summary>
    internal class StorageProviderLiteDBConfig : StorageProviderParameters
    {

        /// <summary>
        /// Database location within the<see cref="Environment.SpecialFolder"/>
        /// </summary>
        public override string Location
        {
            get
            {
                var dbfolder = this["DatabaseFolder"].AsString;
                // If the setting is missing or not a SpecialFolder name, TryParse leaves sf at the
                // enum's default value and the path is built under that folder. Unlike
                // BuildConnectionString, this reads the special folder from application settings,
                // not from the provider parameters.
                Enum.TryParse(ConfigurationManager.AppSettings["StorageSpecialFolder"], out Environment.SpecialFolder sf);
                return System.IO.Path.Combine(Environment.GetFolderPath(sf), dbfolder);
            }
        }
    }
    internal class StorageProviderLiteDB : StorageProvider<StorageProviderLiteDBConfig>
    {
        /// <summary>
        /// Names of the collections holding provider metadata; they share the database with the
        /// per-type item collections, whose names all start with '_'.
        /// </summary>
        internal const string CollectionName = "StoredItems";
        internal const string CollectionTypeName = "TypeNames";
        internal const string CollectionVolumeName = "Volumes";
        internal const string CollectionStorageProviderLocation = "StorageProviderLocation";
        internal const string CollectionStorageProviderName = "StorageProviderName";
        internal const string ConnectionPassword = "STORAGE_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Static, so every instance and every volume shares one registry; Store registers types
        /// here and StoreTypes copies it into whichever database is open at the time.
        /// </summary>
        private static StorageInfo Info = new StorageInfo();
        private static ILog m_Log = Log.Initialize();

        /// <summary>
        /// Rebuilt by each operation just before it opens the database, so it reflects the most
        /// recent call.
        /// </summary>
        public ConnectionString ConnectionString { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public StorageProviderLiteDB(string Volume = "Default")
        {
            // The volume selects the database file later in BuildConnectionString; the default
            // "Default" maps to the plain file name.
            VolumeName = Volume;
            Setup(ProviderParameters);
        }

        public override void Setup(IParameters Configuration = null)
        {
            // A null configuration leaves the current parameters unchanged.
            if (Configuration != null)
            {
                //update/override defaults with any remaining values
                //merge using overwrite
                ProviderParameters.Merge(Configuration);
            }

        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Reads the persisted metadata collections into a new StorageInfo; the static Info is
        /// neither read nor changed here.
        /// </summary>
        public StorageInfo BuildStorageInfo()
        {
            var info = new StorageInfo();

            ConnectionString = BuildConnectionString();
            using (var dbase = new LiteDatabase(ConnectionString))
            {
                //Types
                var ts = dbase.GetCollection(CollectionTypeName).FindAll();
                if (ts != null)
                {
                    foreach (var item in ts)
                    {
                        // Duplicate ids are skipped, so each type is added once, named after its
                        // stored Value field.
                        if (!info.Types.ContainsKey(item["_id"]))
                        {
                            info.Types.Add(new StoredID((string)item["Value"]) { ID = item["_id"] });
                        }
                    }
                }

                //Volume names
                var vs = dbase.GetCollection(CollectionVolumeName).FindAll();
                if (vs != null)
                {
                    var volumes = new List<string>();
                    foreach (var item in vs)
                    {
                        // Volume ids are deduplicated in the same way before being copied into the
                        // array.
                        if (!volumes.Contains(item["_id"].AsString))
                        {
                            volumes.Add(item["_id"].AsString);
                        }
                    }
                    info.Volumes = volumes.ToArray();
                }

                // Only the first stored value is taken as the location, and likewise below for the
                // name.
                if (dbase.CollectionExists(CollectionStorageProviderLocation))
                {
                    var sl = dbase.GetCollection<string>(CollectionStorageProviderLocation).FindAll();
                    if (sl != null)
                    {
                        info.StorageProviderLocation = sl.ToList()[0];
                    }
                }

                if (dbase.CollectionExists(CollectionStorageProviderName))
                {
                    var sn = dbase.GetCollection<string>(CollectionStorageProviderName).FindAll();
                    if (sn != null)
                    {
                        info.StorageProviderName = sn.ToList()[0];
                    }
                }
            }
            return info;
        }

        public override void GetInfo(out StorageInfo Info)
        {
            // Info here is the out parameter, which hides the static field, so callers get what is
            // in the database rather than the in-memory registry.
            Info = BuildStorageInfo();
        }

        public override StorageProviderName Class => StorageProviderName.LiteDB;

        /// <summary>
        /// Builds a ConnectionString for a database
        /// This step involves creating a path if there was none before
        /// </summary>
        /// <returns></returns>
        public ConnectionString BuildConnectionString()
        {
            string dbdir = string.Empty;

            // When the parameter does not parse as a SpecialFolder, dbdir stays empty and
            // Path.Combine returns just the DatabaseFolder value, a path relative to the working
            // directory.
            if (Enum.TryParse(ProviderParameters["StorageSpecialFolder"].AsString, out Environment.SpecialFolder sf))
            {
                dbdir = Environment.GetFolderPath(sf);
            }
            dbdir = Path.Combine(dbdir, ProviderParameters["DatabaseFolder"].AsString);

            // CreateDirectory also creates any missing parent folders, so the file can be opened
            // in a new location.
            if (!string.IsNullOrWhiteSpace(dbdir))
            {
                if (!Directory.Exists(dbdir))
                {
                    Directory.CreateDirectory(dbdir);
                }
            }

            // One file per volume, for example volume "Lab1" gives "Valvabex.Lab1.db"; an empty
            // name gives "Valvabex.db".
            // "Default" (the unvolumed instance) is the plain file too, as SAdmin opens it.
            dbdir = Path.Combine(dbdir, string.IsNullOrEmpty(VolumeName) || VolumeName == "Default" ? "Valvabex.db" : "Valvabex." + VolumeName + ".db");

            return new ConnectionString(dbdir) { Password = ConnectionPassword };
        }

        public override void StoreBatch(StoredItemList ToStoreList)
        {
            Validations.NotNull(ToStoreList, nameof(ToStoreList));
            // Each item's Store opens its own connection, so the batch is not one transaction and
            // a failure keeps the items already written.
            // No database is held open around the loop: Store opens the same file itself.
            foreach (StoredItem item in ToStoreList.Values)
            {
                Store(item);
            }
        }
        public override void Store(StoredItem ToStore)
        {
            // Both the item and a non-empty ID are required before any file is opened.
            Validations.NotNull(ToStore, nameof(ToStore));
            Validations.NotEmptyGuid(ToStore.ID, nameof(ToStore.ID));
            ConnectionString = BuildConnectionString();
            using (var dbase = new LiteDatabase(ConnectionString))
            {
                var item = GetDocumentFromItem(ToStore);
                // Items are grouped into one collection per type, named after the TypeID with '-'
                // replaced by '_', because hyphens are not used in the collection names.
                // LiteDB 5 collection names must not start with a digit, hence the leading '_'.
                var dbInstanceTypeCollectionName = "_" + ToStore.TypeID.ToString().Replace('-','_');
                var stored = dbase.GetCollection<BsonDocument>(dbInstanceTypeCollectionName);

                // Upsert inserts a new document or replaces the one with the same _id, so storing
                // an item twice overwrites it instead of adding a copy.
                stored.Upsert(item);
                // The type is registered in the shared Info and the whole metadata set is
                // rewritten through the same open connection on every store.
                Info.TryRegisterTypeFor(ToStore);
                StoreTypes(dbase);
            }
        }

        public void StoreTypes(LiteDatabase database)
        {
            if (Info.Types != null)
            {
                var types = database.GetCollection(CollectionTypeName);
                // One document is reused for every type; each pass overwrites its _id and Value
                // before the upsert.
                var titem = new BsonDocument();
                foreach (var kvp in Info.Types)
                {
                    titem["_id"] = kvp.Key;
                    titem["Value"] = kvp.Value.Name;
                    types.EnsureIndex("_id");
                    types.Upsert(titem);
                }
            }
            if (Info.Volumes != null)
            {
                var volumes = database.GetCollection(CollectionVolumeName);
                var vitem = new BsonDocument();
                volumes.EnsureIndex("_id");
                foreach (var kvp in Info.Volumes)
                {
                    vitem["_id"] = kvp;
                    volumes.Upsert(vitem);
                }
            }

            //Save the Storage Provider Location in a separate way
            if (Info.StorageProviderLocation != null)
            {
                // The location is written as a plain string document, the same shape
                // BuildStorageInfo reads back with GetCollection<string>.
                var l = database.GetCollection<string>(CollectionStorageProviderLocation);
                l.Upsert(Info.StorageProviderLocation);
            }

            if (Info.StorageProviderName != null)
            {
                var n = database.GetCollection(CollectionStorageProviderName);
                // The provider name itself is the _id, so storing the same name repeatedly leaves
                // a single document.
                var sitem = new BsonDocument() { ["_id"] = Info.StorageProviderName };
                n.EnsureIndex("_id");
                n.Upsert(sitem);
            }

        }
        public override void RetrieveBatch(StoredIDList IDList, out StoredItemList BatchData)
        {
            BatchData = new StoredItemList();

            Validations.NotNull(IDList, nameof(IDList));
            ConnectionString = BuildConnectionString();
            using (var dbase = new LiteDatabase(ConnectionString))
            {
                // Collection names are read once; for each requested ID the collections are
                // searched in order and the first match wins, metadata collections included. IDs
                // found nowhere are simply absent from BatchData.
                var names = dbase.GetCollectionNames();
                if (IDList.Keys != null)
                {
                    foreach (var id in IDList.Keys)
                    {
                        foreach (var name in names)
                        {
                            var stored = dbase.GetCollection<BsonDocument>(name);
                            var docRetrieved = stored.FindById(id);
                            if (docRetrieved != null)
                            {
                                BatchData.Add(GetStoredItem(docRetrieved));
                                break;
                            }
                        }
                    }
                }
            }
        }

        public override void Retrieve(Guid ID, out StoredItem Retrieved)
        {
            Validations.NotEmptyGuid(ID, nameof(ID));
            ConnectionString = BuildConnectionString();
            // Retrieved starts as an empty StoredItem, which is what the caller receives when no
            // collection holds the ID; a miss raises no exception.
            Retrieved = new StoredItem();
            using (var dbase = new LiteDatabase(ConnectionString))
            {
                //We don't have the TypeID, go get it
                var names = dbase.GetCollectionNames();
                // Without the TypeID the owning collection is unknown, so each one is probed until
                // FindById returns a document.
                foreach (var name in names)
                {
                    var stored = dbase.GetCollection<BsonDocument>(name);
                    var docRetrieved = stored.FindById(ID);
                    if (null != docRetrieved)
                    {
                        Retrieved = GetStoredItem(docRetrieved);
                        return;
                    }
                }
            }
        }

        public override void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList)
        {
            IDList = new StoredIDList();
            ConnectionString = BuildConnectionString();
            using (var dbase = new LiteDatabase(ConnectionString))
            {

                var names = dbase.GetCollectionNames();
                // Only the first TypeID in the criteria picks the collection; a null TypeIDs list,
                // or a type with no collection yet, gives an empty list.
                if (Criteria.TypeIDs != null)
                {
                    var name = "_" + Criteria.TypeIDs.FirstOrDefault().ToString().Replace('-', '_');
                    if (names.Contains(name))
                    {
                        //if collection type exists
                        var stored = dbase.GetCollection<BsonDocument>(name);
                        stored.EnsureIndex("_id");
                        foreach(var docOfType in stored.FindAll())
                        {
                            StoredItem item = GetStoredItem(docOfType);
                            // A true result from Filter excludes the item; kept items are listed
                            // with only their ID, name and tags.
                            if (!Filter(item, Criteria))
                            {
                                IDList.Add(new StoredID()
                                {
                                    ID = item.ID,
                                    Name = item.Name,
                                    Tags = item.Tags
                                });
                            }
                        }
                    }
                }
            }
        }

        public override void Remove(Guid ID)
        {
            Validations.NotEmptyGuid(ID, nameof(ID));
            ConnectionString = BuildConnectionString();
            using (var dbase = new LiteDatabase(ConnectionString))
            {
                // Deletes from the first collection holding the ID and stops; an ID found nowhere
                // is ignored without error.
                var names = dbase.GetCollectionNames();
                foreach (var name in names)
                {
                    var stored = dbase.GetCollection<BsonDocument>(name);
                    var docRetrieved = stored.FindById(ID);
                    if (null != docRetrieved)
                    {
                        stored.Delete(ID);
                        return;
                    }
                }
            }
        }
        public override bool CheckOn(Guid ID, out StoredItemManifest Manifest)
        {
            // Preset so that a false result still leaves the caller a non-null manifest marked
            // Uninitialized.
            Manifest = new StoredItemManifest() { TypeID = Guid.Empty, ParentID = Guid.Empty, Owner = null, Attributes = StoredItemAttributes.Uninitialized };
            Validations.NotEmptyGuid(ID, nameof(ID));
            ConnectionString = BuildConnectionString();
            using (var dbase = new LiteDatabase(ConnectionString))
            {
                var names = dbase.GetCollectionNames();
                foreach(var name in names)
                {
                    var stored = dbase.GetCollection<BsonDocument>(name);
                    var docRetrieved = stored.FindById(ID);
                    if(null==docRetrieved)
                    {
                        continue;
                    }
                    // The whole document is decoded into a StoredItem only so the manifest can be
                    // built from it.
                    Manifest = new StoredItemManifest(GetStoredItem(docRetrieved));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// GetStoredItem reverses this mapping, so field names must match on both sides. The owner
        /// is flattened into three fields: name, authentication flag and authentication type.
        /// </summary>
        private BsonDocument GetDocumentFromItem(StoredItem ToStore)
        {
            var document = new BsonDocument()
            {
                ["_id"] = ToStore.ID,
                ["Attributes"] = (int)ToStore.Attributes,
                ["Data"] = ToStore.Data,
                ["TypeID"] = ToStore.TypeID,
                ["TypeName"] = ToStore.TypeName,
                ["ParentID"] = ToStore.ParentID,
                ["Owner"] = ToStore.Owner.Name,
                ["OwnerIsAuthenticated"] = ToStore.Owner.IsAuthenticated,
                ["OwnerAuthenticationType"] = ToStore.Owner.AuthenticationType,
                ["TimeCreated"] = ToStore.TimeCreated,
                ["TimeModified"] = ToStore.TimeModified,
                ["Name"] = ToStore.Name,

            };
            // Tags become an XML string when there is at least one, otherwise an empty string, so
            // the field is always text; the dynamic local can hold either the list or the string.
            dynamic o = ToStore.Tags;
            if (o.Count > 0)
            {
                o = Serialization.ToXML(ToStore.Tags);
            }
            else
            {
                o = String.Empty;
            }
            document["Tags"] = o;


            return document;
        }

        private StoredItem GetStoredItem(BsonDocument Document)
        {
            // The owner identity is rebuilt first from the three flattened fields, since the
            // StoredItem constructor takes it.
            StoredItem toReturn = new StoredItem(new Identity(Document["Owner"].AsString, Document["OwnerIsAuthenticated"].AsBoolean, Document["OwnerAuthenticationType"].AsString));
            toReturn.Attributes = (StoredItemAttributes)Document["Attributes"].AsInt32;
            // Each cast expects the value type written by GetDocumentFromItem, so a document
            // stored with another shape fails here.
            toReturn.Data = (byte[])Document["Data"];
            toReturn.ID = (Guid)Document["_id"];
            toReturn.TypeID = (Guid)Document["TypeID"];
            toReturn.TypeName = (string)Document["TypeName"];
            toReturn.ParentID = (Guid)Document["ParentID"];
            toReturn.TimeCreated = (DateTime)Document["TimeCreated"];
            toReturn.TimeModified = (DateTime)Document["TimeModified"];
            toReturn.Name = (string)Document["Name"];
            // An empty Tags string means none were saved, so Tags keeps whatever the constructor
            // set; otherwise the XML is deserialized into a ParameterList.
            if (Document["Tags"] != "")
            {
                toReturn.Tags = Serialization.FromXML<ParameterList>(Document["Tags"].AsString);
            }
            return toReturn;
        }
    }
}
