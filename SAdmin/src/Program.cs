/*
 * Runs a command-line administrator for Valvabex storage: Main registers the switch grammar,
 * checks the arguments and passes them to DoAdmin, which sends each root switch to its handler.
 * The -recache and -migrate paths open LiteDB volume files directly and return before any service
 * client exists. The other paths work through Client or ClientVolume connections, and DoAdmin
 * disconnects its Client in finally. Handlers share one Args object and the static errorCode,
 * which Main returns as the exit code. Outside -list, several actions can run in one call, in the
 * fixed order import, patch, export, delete, parent, duplicate.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exceptions;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Protocols.Sequencer;
using Valvabex.Results;
using Valvabex.Security;
using Valvabex.Security.Accounts;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Valvabex.Utilities.Common;
using LiteDB;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Valvabex.Generics.Extensions;
using Product = Valvabex.Products.Product;
using Protocol = Valvabex.Protocols.Protocol;
using Result = Valvabex.Results.Result;

namespace SAdmin
{
    [Valvabex.Generics.Attributes.Audited]
    class Program
    {
        /// <summary>
        /// Process exit code returned by Main: it stays None unless Main records BadSyntax or an
        /// import failure sets FailedImport, and later successes never reset it.
        /// </summary>
        private static ErrorCodes errorCode = ErrorCodes.None;
        // Same password as the service opens the volume files with (Valvabex.StorageManager.Impl StorageProviderLiteDB.ConnectionPassword)
        private static string ConnectionPassword = "STORAGE_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// The -recache and -migrate switches return before the service-account check and before a
        /// Client is created, so they need no running service connection. An exception escaping any
        /// handler ends the remaining actions, is shown by the catch below and leaves errorCode
        /// unchanged.
        /// </summary>
        private static void DoAdmin(Args args)
        {
            Client client = null;

            try
            {
                LogManager.Log.Info(string.Concat("Initiated, ", args));

                if (args.IsSet("-recache"))
                {
                    DoRebuildCache(args);
                    return;
                }

                if (args.IsSet("-migrate"))
                {
                    DoMigrateDB(args);
                    return;
                }

                // Import and patch skip the account assertion; every other command checks it
                // first, and if it throws, client is still null, so finally has nothing to
                // disconnect.
                if (!args.IsSet("-patch") && !args.IsSet("-import"))
                    AccountManager.AssertValvabexServiceAccount();

                // A bare -vol connects to the default volume and a -vol value targets that volume.
                // DoVolume then opens its own ClientVolume for registering, unregistering or
                // listing volume names before the item actions run on this client.
                client = args.IsSetWithValue("-vol") ? new Client(args["-vol"]) : new Client();
                if (args.IsSet("-vol"))
                    DoVolume(args);

                // -list excludes the other actions here; DoList applies -export, -del and
                // -reparent itself, once per listed item or to the whole result.
                if (args.IsSet("-list"))
                {
                    DoList(args, ref client);
                }
                else
                {
                    if (args.IsSet("-import"))
                        DoImport(args, ref client);
                    if (args.IsSet("-patch"))
                        DoPatch(args, ref client);
                    if (args.IsSet("-export"))
                        DoExport(args, ref client);
                    if (args.IsSet("-del"))
                        DoRemove(args, ref client);
                    if (args.IsSet("-parent"))
                        DoParent(args, ref client);
                    if (args.IsSet("-dup"))
                        DoDuplicate(args, ref client);
                }
            }
            catch (Exception ex)
            {
                // Through DebugConsole only the first non-empty line of the message reaches the
                // console, in red, while the full message is logged at Debug level.
                LogManager.Log.DebugConsole(ex.Message, "! ", ConsoleColor.Red, ConsoleColor.Black);
            }
            finally
            {
                if (client != null)
                    client.Disconnect();
            }
        }

        /// <summary>
        /// Type switches that GetTypeName scans in list order; -raw is last and is filled in by the
        /// static constructor.
        /// </summary>
        private static List<string> typeSwitches = new List<string>();

        static Program()
        {
            typeSwitches.Add("-product");
            typeSwitches.Add("-protocol");
            typeSwitches.Add("-result");
            typeSwitches.Add("-raw");
        }

        /// <summary>
        /// Returns the one type switch present, e.g. "-result" for "-import a.xml -result". With
        /// -product and -raw, -raw wins because it is reached last and returns at once; with two of
        /// -product, -protocol and -result, the duplicate exception fires before -raw is checked.
        /// Returns null when none is set unless AssertInclusion demands one.
        /// </summary>
        private static string GetTypeName(Args args, bool AssertInclusion)
        {
            string TypeName = null;

            foreach (string s in typeSwitches)
            {
                if (s == "-raw" && args.IsSet(s))
                    return s;

                if (args.IsSet(s))
                {
                    if (TypeName == null)
                        TypeName = s;
                    else
                        throw new ArgumentException("Duplicate type names found, one is enough");
                }
            }

            if ((TypeName == null) && (AssertInclusion))
                throw new ArgumentException("Type name missing");

            return TypeName;
        }

        /// <summary>
        /// The return value is the errorCode enum cast to int, so scripts can tell bad syntax from
        /// a failed import.
        /// </summary>
        static int Main(string[] args)
        {
            Args dargs = new Args(args);

            AddSyntaxChecks(dargs);

            if (dargs.CheckSyntax(true))
                DoAdmin(dargs);
            else
            {
                Syntax(null);
                errorCode = ErrorCodes.BadSyntax;
            }
            return (int)errorCode;
        }

        /// <summary>
        /// Registers the root commands and the pairwise switch rules that CheckSyntax evaluates in
        /// Main before any handler runs. A new command has to be added to the root list here as
        /// well as dispatched in DoAdmin.
        /// </summary>
        private static void AddSyntaxChecks(Args args)
        {
            args.SetRootCommands(new string[] {
                                              "-del",
                                              "-dup",
                                              "-export",
                                              "-import",
                                              "-list",
                                              "-parent",
                                              "-patch",
                                              "-vol",
                                              "-migrate",
                                              "-recache"});

            args.AddSyntaxCheck("-child", Args.Syntax.ParametersRequired, "-parent", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-copies", Args.Syntax.ParametersRequired, "-dup", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-patch", Args.Syntax.ParametersRequired, "-product", Args.Syntax.ParametersRequired | Args.Syntax.NoParameters);

            args.AddSyntaxCheck("-reg", Args.Syntax.ParametersRequired, "-vol", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-unreg", Args.Syntax.ParametersRequired, "-vol", Args.Syntax.ParametersRequired);

            args.AddSyntaxCheck("-pass", Args.Syntax.ParametersRequired, "-import", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-path", Args.Syntax.ParametersRequired, "-import", Args.Syntax.ParametersRequired);

            args.AddSyntaxCheck("-owner", Args.Syntax.ParametersRequired, "-list", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-reparent", Args.Syntax.ParametersRequired, "-list", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-product", Args.Syntax.ParametersRequired, "-protocol", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-product", Args.Syntax.ParametersRequired, "-result", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-protocol", Args.Syntax.ParametersRequired, "-result", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-raw", Args.Syntax.ParametersRequired, "-product", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-raw", Args.Syntax.ParametersRequired, "-protocol", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-raw", Args.Syntax.ParametersRequired, "-result", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-dup", Args.Syntax.ParametersRequired, "-list", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-import", Args.Syntax.ParametersRequired, "-list", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-patch", Args.Syntax.ParametersRequired, "-list", Args.Syntax.ParametersOptional);
            args.AddSyntaxCheck("-reg", Args.Syntax.ParametersRequired, "-unreg", Args.Syntax.ParametersOptional);

            args.AddSyntaxCheck("-list", Args.Syntax.ParametersOptional, "-del", Args.Syntax.NoParameters);

            args.AddSyntaxCheck("-vol", Args.Syntax.ParametersNoValue | Args.Syntax.ParametersRequired, "-list", Args.Syntax.ParametersRequired);
            args.AddSyntaxCheck("-child", Args.Syntax.NoParameters);
            args.AddSyntaxCheck("-copies", Args.Syntax.NoParameters);
            args.AddSyntaxCheck("-dup", Args.Syntax.NoParameters);
            args.AddSyntaxCheck("-name", Args.Syntax.NoParameters);
            args.AddSyntaxCheck("-parent", Args.Syntax.NoParameters);
            args.AddSyntaxCheck("-import", Args.Syntax.NoParameters);
            args.AddSyntaxCheck("-reparent", Args.Syntax.NoParameters);
        }

        /// <summary>
        /// Prints the version banner taken from the entry assembly, then either the message as an
        /// "oops" line or, for null or whitespace, the full usage text.
        /// </summary>
        private static void Syntax(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(string.Format("sAdmin v{0} // Valvabex Storage Administrator", Assembly.GetEntryAssembly().GetName().Version));
            Console.ForegroundColor = ConsoleColor.White;

            if (!string.IsNullOrWhiteSpace(message))
                Console.WriteLine(string.Format("oops: {0}!" + Environment.NewLine, message));
            else
                Console.WriteLine(@"     
 sAdmin -del|-dup|-export|-import|-list|-parent|-patch|-vol 
  
 Import/Export:
    -import <filename,...> -product|-protocol|-result|-raw [-path <path>] 
    -import <filename.package> [-pass <phrase>]
    -export <guid,...> -path <path> [-product|-protocol|-result]
    -migrate [path] [-force]

 List*:
    -list <guid>|-product|-protocol|-result [List Options]    

    * optionally chain with -del, -export, -reparent <guid>
                                                                
 List Options:
    -parent <guid>                      filter items by parent guid
    -owner                              filter items by owner
    -name <prefix>                      filter items by name prefix
    -date <date>                        filter items by date
    -vol                                list volume names
    -vol [<name>]                       enumerate items of a volume

 Patching:
    -patch -product <guid> -type int|intarray|string|time|real [param=<value>*]

   * any number of parameters are allowed

 Miscellaneous:   
    -del <guid,...>                     delete item with guid     
    -dup <guid> [Duplicate Options]     duplicate item   
    -parent <guid> -child <guid,...>    associate parent and child 
    -vol <name> -reg|-unreg             register/unregister a volume name

 Duplicate Options:
    -copies <number>                    number of duplicate(s)
    -name <new name>                    name of duplicate(s)
    -date <new date>                    date of duplicate(s)");
        }

        /// <summary>
        /// Fetches all children in one batch, sets each ParentID and writes them back in one batch.
        /// Failures are printed and logged here and never reach the caller, so a -reparent chained
        /// from DoList cannot raise an error there.
        /// </summary>
        private static void DoParent(Guid guidParent, StoredIDList childrenID, ref Client client)
        {
            try
            {
                Console.Write("Retrieving all candidate children items, ");
                StoredItemList childrenItems;
                client.RetrieveBatch(childrenID, out childrenItems);

                Console.Write("Parenting, ");
                foreach (StoredItem si in childrenItems.Values)
                    si.ParentID = guidParent;

                Console.Write("Writing; ");
                client.StoreBatch(childrenItems);

                Console.WriteLine("Parented.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Aborted: {0}", ex.Message));
                LogManager.Log.Error(ex);
            }        
        }

        /// <summary>
        /// Both switches must carry values. "-parent P -child A,B" builds two StoredIDs that are
        /// re-parented under P. A malformed GUID throws FormatException, which the catch reports
        /// before anything is written.
        /// </summary>
        private static void DoParent(Args args, ref Client client)
        {
            try
            {
                if (!args.IsSetWithValue("-parent"))
                    throw new ArgumentException(string.Format("{0} is missing required identifier", "-parent"), "-parent");

                if (!args.IsSetWithValue("-child"))
                    throw new ArgumentException(string.Format("{0} is missing required identifier", "-child"), "-child");

                // get the guid for the new parent
                Guid guidParent = new Guid(args["-parent"]);
                
                // get the guids for the children
                StoredIDList childrenID = new StoredIDList();
                foreach (string s in args["-child"].Split(new char[] { ',' }) )
                    childrenID.Add(new StoredID() { ID = new Guid(s) });

                // do it
                DoParent(guidParent, childrenID, ref client);
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Aborted: {0}", ex.Message));
                LogManager.Log.Error(ex);
            }
        }

        /// <summary>
        /// Removes one item. A failure is reported and logged but does not stop the later IDs in
        /// DoRemove(Args) or the DoList loop.
        /// </summary>
        private static void DoRemove(Guid ID, ref Client client)
        {
            try
            {
                Console.Write(string.Format("Removing '{0}', ", ID));
                client.Remove(ID);
                Console.WriteLine("Removed.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Aborted: {0}", ex.Message));
                LogManager.Log.Error(ex);
            }
        }

        /// <summary>
        /// Each comma-separated entry is trimmed before parsing. A malformed GUID throws out of
        /// this method into DoAdmin, which skips the rest of the list and any later -parent or -dup
        /// action.
        /// </summary>
        private static void DoRemove(Args args, ref Client client)
        {
            if (!args.IsSetWithValue("-del"))
                throw new ArgumentException(string.Format("{0} is missing required identifier", "-del"), "-del");

            foreach (string s in args["-del"].Split(new char[] { ',' }))
                DoRemove(new Guid(s.Trim()), ref client);
        }

        /// <summary>
        /// Joins the special folder named by the StorageSpecialFolder app setting with the
        /// DatabaseFolder setting, creating the directory so LiteDB can create volume files in it.
        /// The migration marker file also lives here.
        /// </summary>
        private static string BuildPathToDatabase()
        {
            Environment.SpecialFolder specialFolder = Environment.SpecialFolder.CommonApplicationData;
            Enum.TryParse(ConfigurationManager.AppSettings["StorageSpecialFolder"], out specialFolder);
            var path = Environment.GetFolderPath(specialFolder);

            // create the full path combining the base path and the folder name in the config
            path = $@"{path}\{ConfigurationManager.AppSettings["DatabaseFolder"]}";

            // if the path doesn't exist, create it
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }
        /// <summary>
        /// Maps a volume name to its file: "Default" or an empty name selects Valvabex.db, and any
        /// other name, e.g. "Lab", selects Valvabex.Lab.db. The match is case-sensitive, so
        /// "default" selects Valvabex.default.db. The password is attached so the file opens the
        /// same way as in the service.
        /// </summary>
        private static ConnectionString BuildConnectionString(string VolumeName)
        {
            string filename = BuildPathToDatabase();
            if (!VolumeName.Equals("Default") && !string.IsNullOrEmpty(VolumeName))
                filename += $@"\Valvabex.{VolumeName}.db";
            else
                filename += @"\Valvabex.db";

            return new ConnectionString(filename) { Password = ConnectionPassword };
        }

        /// <summary>
        /// Stores a batch in two passes: the first collects the distinct type collection names, the
        /// second builds each collection's documents and inserts them with InsertBulk. A type not
        /// yet in info is added on first sight and StoreTypes upserts the accumulated type names.
        /// InsertBulk inserts rather than upserts, so re-storing an existing ID is unlike Store.
        /// </summary>
        private static void StoreBatch(Dictionary<Guid, IStoredItem>.ValueCollection list, string VolumeName)
        {
            Validations.NotNull(list, "list");

            StorageInfo info = new StorageInfo();
            using (var db = new LiteDatabase(BuildConnectionString(VolumeName)))
            {
                db.GetCollectionNames();
                var tns = new List<string>();

                foreach (var ToStore in list)
                {
                    // Each type ID becomes a collection name, with hyphens replaced because LiteDB
                    // collection names may not contain them.
                    // LiteDB 5 collection names must not start with a digit: "_" + type ID, as the service (Valvabex.StorageManager.Impl) names them.
                    string logicalDB = "_" + ToStore.TypeID.ToString().Replace("-", "_");
                    if (!tns.Contains(logicalDB))
                        tns.Add(logicalDB);
                }

                foreach (var tn in tns)
                {
                    List<BsonDocument> bsonItem = new List<BsonDocument>();
                    foreach (StoredItem ToStore in list)
                    {
                        string logicalDB = "_" + ToStore.TypeID.ToString().Replace("-", "_");
                        if (tns.Contains(logicalDB) && logicalDB.Equals(tn))
                        {
                            bsonItem.Add(ConvertToBsonDocument(ToStore));
                        }

                        if (!info.Types.ContainsKey(ToStore.TypeID))
                        {
                            info.Types.Add(new StoredID(ToStore.TypeName) { ID = ToStore.TypeID });

                            // it's unlikely but possible
                            StoreTypes(db, info);
                        }
                    }

                    db.GetCollection(tn).InsertBulk(bsonItem, 5000);
                }
            }
        }

        /// <summary>
        /// Upserts a single item into its type collection, so re-storing an ID replaces the
        /// document. A forced re-migration therefore overwrites earlier records instead of adding
        /// copies. When the freshly built info lacks the item's type, the type is added and
        /// StoreTypes upserts its name into TypeNames.
        /// </summary>
        private static void Store(StoredItem ToStore, string VolumeName)
        {
            StorageInfo info = new StorageInfo();
            Validations.NotNull(ToStore, "ToStore");
            Validations.NotEmptyGuid(ToStore.ID, "ID");

            using (var db = new LiteDatabase(BuildConnectionString(VolumeName)))
            {
                // Same naming as StoreBatch, so both paths write to the same collection for a
                // given type.
                string logicalDB = "_" + ToStore.TypeID.ToString().Replace("-", "_");
                var col = db.GetCollection<BsonDocument>(logicalDB);

                BsonDocument docItem = ConvertToBsonDocument(ToStore);

                col.Upsert(docItem);

                if (!info.Types.ContainsKey(ToStore.TypeID))
                {
                    info.Types.Add(new StoredID(ToStore.TypeName) { ID = ToStore.TypeID });

                    // it's unlikely but possible
                    StoreTypes(db, info);
                }
            }
        }

        /// <summary>
        /// Flattens a StoredItem into one document: the item ID becomes _id, attributes are stored
        /// as int, the owner identity is split into three fields, and tags become an XML string, or
        /// an empty string when there are none. RebuildCache reads _id and TimeModified back by
        /// name, so those keys must stay in step.
        /// </summary>
        private static BsonDocument ConvertToBsonDocument(StoredItem ToStore)
        {
            BsonDocument docItem = new BsonDocument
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
                ["Name"] = ToStore.Name

            };
            string StoredIDTags;
            if (ToStore.Tags.Count > 0)
            {
                StoredIDTags = Serialization.ToXML(ToStore.Tags);
            }
            else
            {
                StoredIDTags = "";
            }
            docItem["Tags"] = StoredIDTags;
            return docItem;
        }

        /// <summary>
        /// Metadata collection names kept in each volume file beside the item collections, which
        /// this code prefixes with "_" so they do not clash.
        /// </summary>
        internal const string CollectionTypeName = "TypeNames";
        internal const string CollectionVolumeName = "Volumes";
        internal const string CollectionStorageProviderLocation = "StorageProviderLocation";
        internal const string CollectionStorageProviderName = "StorageProviderName";

        /// <summary>
        /// Writes whichever parts of Info are non-null: one TypeNames document per type, keyed by
        /// type ID with the name as Value, then the volume, provider location and provider name.
        /// Each upsert is keyed on _id, so repeated calls for the same type rewrite the document
        /// rather than adding another.
        /// </summary>
        private static void StoreTypes(LiteDatabase database, StorageInfo Info)
        {
            if (Info.Types != null)
            {
                var colTypes = database.GetCollection(CollectionTypeName);
                var bsonType = new BsonDocument();
                foreach (var entry in Info.Types)
                {
                    bsonType["_id"] = entry.Key;
                    bsonType["Value"] = entry.Value.Name;
                    colTypes.EnsureIndex("_id", false);
                    colTypes.Upsert(bsonType);
                }
            }

            if (Info.Volumes != null)
            {
                var colVol = database.GetCollection(CollectionVolumeName);
                var bsonVol = new BsonDocument();
                foreach (string volume in Info.Volumes)
                    bsonVol["_id"] = volume;
                colVol.EnsureIndex("_id", false);
                colVol.Upsert(bsonVol);
            }

            if (Info.StorageProviderLocation != null)
            {
                var colLoc = database.GetCollection<string>(CollectionStorageProviderLocation);
                colLoc.Upsert(Info.StorageProviderLocation);
            }

            if (Info.StorageProviderName != null)
            {
                var colName = database.GetCollection(CollectionStorageProviderName);
                var bsonName = new BsonDocument { ["_id"] = Info.StorageProviderName };
                colName.EnsureIndex("_id", false);
                colName.Upsert(bsonName);
            }
        }

        /// <summary>
        /// Copies every item of every stored type from the connected volume into the LiteDB file of
        /// the same volume name through Store, adding a "Success" log line per item under a
        /// timestamped volume header. A failure stops only the rest of that type. The final count
        /// includes items stored before any failure.
        /// </summary>
        private static void DoExportDatabase(Args args, ref Client client, ref System.Text.StringBuilder Log)
        {
            StoredIDList ToExport;
            StorageInfo info;

            client.GetInfo(out info);
            ToExport = info.Types;
            int ItemsMigrated = 0;

            // With no stored types nothing is copied and nothing is logged for this volume.
            if (ToExport.Count == 0)
            {
                Console.WriteLine("None found");
                return;
            }
            Log.AppendLine("-- " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " - " + client.VolumeName + " --");
            foreach (StoredID id in ToExport.Values)
            {
                try
                {
                    string typename = id.Name;
                    StoredItemList SourceItems = new StoredItemList();
                    EnumerationCriteria ec = new EnumerationCriteria(typename);

                    StoredIDList sidItemsToMigrate;
                    client.Enumerate(ec, out sidItemsToMigrate);

                    StoredItemList ItemsToMigrate;
                    client.RetrieveBatch(sidItemsToMigrate, out ItemsToMigrate);
                    foreach (StoredItem itm in ItemsToMigrate.Values)
                    {
                        Log.Append(itm.TypeName + "." + itm.Name + " - ");
                        Store(itm, client.VolumeName);
                        ItemsMigrated++;
                        Log.AppendLine("Success");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + ex.Message);
                    Log.AppendLine("Failure: " + ex.Message);
                }
            }
            Console.WriteLine("i {0} items migrated for volume {1}", ItemsMigrated, client.VolumeName);
        }

        /// <summary>
        /// Default -migrate source: a Valvabex folder under the special folder named by
        /// StorageSpecialFolder. Any failure while resolving it is rethrown as
        /// NotSupportedException, keeping the original as the inner exception.
        /// </summary>
        private static string GetStorageFolder()
        {
            try
            {
                Environment.SpecialFolder specialFolder = Environment.SpecialFolder.CommonApplicationData;
                Enum.TryParse(ConfigurationManager.AppSettings["StorageSpecialFolder"], out specialFolder);

                return Path.Combine(
                    Environment.GetFolderPath(specialFolder),
                     "Valvabex");
            }
            catch (Exception ex)
            {
                throw new NotSupportedException("Source data not found", ex);
            }
        }

        /// <summary>
        /// Migrates one legacy volume folder. Every *.gz record below it is deserialized, upserted
        /// into the LiteDB file of the volume named by the folder's extension and added to that
        /// volume's manifest cache. Records run on 8 threads, and the lock on the shared cache
        /// serializes the write, the cache insert and the counter, so progress counts are exact. A
        /// failed record is reported and logged without stopping the others. Returns the volume
        /// name when at least one record migrated, else null.
        /// </summary>
        private static string DoMigrateVolume(string VolumePath, System.Text.StringBuilder Messages, ref ManifestCacheByName Cache)
        {
            Console.Write("i " + VolumePath);

            var record_paths = Directory.GetFiles(VolumePath, "*.gz", SearchOption.AllDirectories);
            var total = record_paths.Length;

            Console.WriteLine($" - {total} record(s) found");

            // get volume name from path, e.g. '.default'
            var volumename = System.IO.Path.GetExtension(VolumePath).Trim(new char[] { '.' });
            // For example, Storage.default gives "default" and so Valvabex.default.db, since the
            // "Default" match is case-sensitive. A folder named just Storage has no extension,
            // gives "" and maps to Valvabex.db.
            Messages.AppendLine($"i {volumename} - {total} record(s) found");

            Console.WriteLine("i Migrating...");
            // Records are spread over 8 worker threads, and ProcessContext sets this volume's
            // entry of the shared cache as the per-record context.
            LoadBalancedProcessor<string, ManifestCache> Items = new LoadBalancedProcessor<string, ManifestCache>(record_paths);
            Items.ThreadCount = 8;
            Items.ProcessContext = Cache[volumename];
            int count = 0;
            Items.Process((record, cache) =>
            {
                try
                {
                    var item = Serialization.FromFile<StoredItem>(record, null);
                    var id = item.ID;
                    var name = item.Name;
                    var typeid = item.TypeID;
                    var typename = item.TypeName;

                    lock (cache)
                    {
                        Store(item, volumename);

                        cache.Add(new StoredItemManifest(item));
                        var message = $"i {++count}/{total} migrated";
                        // One backspace per character moves the cursor back, so the next progress
                        // line overwrites this one in place.
                        message += new string(Convert.ToChar(8), message.Length);
                        Console.Write(message);
                    }
                }
                catch (Exception ex)
                {
                    var message = Environment.NewLine + "x " + volumename + "." + record + " - " + ex.Message;
                    Console.WriteLine(message);
                    Messages.AppendLine(message);
                }
            });

            if (count > 0)
                Console.WriteLine();

            Messages.AppendLine($"i {volumename} - {count} record(s) migrated");

            return (count > 0) ? volumename : null;
        }

        /// <summary>
        /// Converts all top-level Storage* folders into LiteDB files once: the log file written in
        /// the database folder marks completion and blocks another run unless -force is given.
        /// After all volumes, the manifest cache is persisted and the migrated volume names are
        /// stored as the LiteDB value under the service's Storage registry key. If writing the
        /// marker fails, the next run is not blocked.
        /// </summary>
        private static void DoMigrateDB(Args args)
        {
            var dbPath = BuildPathToDatabase();
            var migrationFile = Path.Combine(dbPath, ConfigurationManager.AppSettings["MigrationFileName"]);
            if (File.Exists(migrationFile) && !args.IsSet("-force"))
            {
                FileInfo fi = new FileInfo(migrationFile);
                throw new InvalidOperationException("Migration has already been performed on " + fi.CreationTime.ToShortDateString());
            }

            System.Text.StringBuilder log = new System.Text.StringBuilder();

            // A -migrate value overrides the source folder; otherwise the Valvabex folder from
            // GetStorageFolder is searched.
            var sPath = args.IsSetWithValue("-migrate") ? args["-migrate"] : GetStorageFolder();
            ManifestCacheByName manifestCache = new ManifestCacheByName();

            var volume_paths = Directory.GetDirectories(sPath, "Storage*", SearchOption.TopDirectoryOnly);
            var volumes = new List<string>();
            foreach (var path in volume_paths)
            {
                var volume = DoMigrateVolume(path, log, ref manifestCache);
                if (!string.IsNullOrEmpty(volume))
                    volumes.Add(volume);
            }

            manifestCache.TryPersist(dbPath);

            // store provider in registry for future reference
            var registryKey = LocalRegistry.Service;
            // A missing service key or Storage subkey silently skips the registry update, while
            // migration itself still counts as done.
            if (registryKey != null)
                using (RegistryKey sk = registryKey.OpenSubKey("Storage", true))
                    if (sk != null)
                    {
                        sk.SetValue("LiteDB", volumes.ToArray());
                    }             

            try
            {
                File.WriteAllText(migrationFile, log.ToString());
                Console.WriteLine("i Successfully completed");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception has occured: " + ex.Message);
            }
        }

        /// <summary>
        /// Imports one XML file as a single item. The text is read as TSerialized and, if that
        /// throws, as TAltSerialized; for -protocol, a StyledProtocol file is accepted after
        /// Protocol fails. A StoredItem is stored as is and anything else is wrapped in a new one.
        /// Any failure, including a missing file or both reads failing, is printed and logged and
        /// sets FailedImport, and DoImport goes on with the next file.
        /// </summary>
        private static void DoImportType<TSerialized, TAltSerialized>(string filename, ref Client client, Args args)
        {
            try
            {
                string message = null;

                // check exists
                if (!File.Exists(filename))
                    throw new ArgumentException(string.Format("Failed to locate import file at '{0}'", filename));

                message = string.Format("Found import file at '{0}'", filename);
                Console.WriteLine(message);
                LogManager.Log.Info(message);

                // read all text
                string json;
                using (StreamReader reader = new StreamReader(filename))
                    json = reader.ReadToEnd();

                // martial it; og first, then alt serialized type
                object import = null;
                try
                {
                    import = Valvabex.Generics.Serialization.FromXML<TSerialized>(json);
                }
                catch
                {
                    import = Valvabex.Generics.Serialization.FromXML<TAltSerialized>(json);
                }

                Console.WriteLine(string.Format("Import file validated as type '{0}'", import.GetType().Name));

                // convert to stored item
                StoredItem item;
                if (import is StoredItem)
                    item = import as StoredItem;
                else
                    item = new StoredItem(import);

                // refresh date?
                if (args.IsSet("-date"))
                    RefreshDate(item);

                // store it
                client.Store(item);

                // note as done
                message = string.Format("Successfully imported type '{0}' from file '{1}'", import.GetType().Name, filename);
                Console.WriteLine(message);
                LogManager.Log.Info(message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Failed to import file '{0}' with error: '{1}'", filename, ex.Message));
                LogManager.Log.Error(ex);
                errorCode = ErrorCodes.FailedImport;
            }
        }

        /// <summary>
        /// Each comma-separated entry is a file pattern resolved in -path or the current directory,
        /// so "-import *.xml,b.package" takes every match. A path containing ".package" anywhere is
        /// read as a package with the optional -pass phrase. Other files need exactly one type
        /// switch, and GetTypeName throws otherwise, which ends the whole import in DoAdmin.
        /// </summary>
        private static void DoImport(Args args, ref Client client)
        {
            if (!args.IsSetWithValue("-import"))
                throw new ArgumentException(string.Format("{0} is missing required filename", "-import"), "-import");



            string message = null;

            string path = args.IsSetWithValue("-path") ? args["-path"] : Environment.CurrentDirectory;
            foreach (string FileInAbsolutePath in args["-import"].Split(new char[] { ',' }))
            {
                // Directory.GetFiles treats the entry as a search pattern, so wildcards expand and
                // an entry that matches nothing imports nothing without any message.
                foreach (string filename in System.IO.Directory.GetFiles(path, FileInAbsolutePath.Trim()))
                {

                    if (filename.IndexOf(".package") >= 0)
                    {
                        // Package.FromFile runs outside the try below, so a package that cannot be
                        // opened ends the import through DoAdmin's catch and errorCode is not set.
                        Package package = Package.FromFile(filename, args.IsSetWithValue("-pass") ? args["-pass"] : null);

                        message = string.Format("Found package file at '{0}'", filename);
                        Console.WriteLine(message);
                        LogManager.Log.Info(message);

                        // refresh dates?
                        if (args.IsSet("-date"))
                            foreach (var entry in package.Items)
                                RefreshDate(entry.Value);

                        // The listed lines come from the package's own items, while the count in
                        // the success message is the number of identities ImportPackage returns.
                        try
                        {
                            // import it
                            Valvabex.Metadata.IdentifiableList importIdentities = client.ImportPackage(package, null);

                            // show it
                            foreach (var entry in package.Items)
                                Console.WriteLine(string.Format("{0} : {1} : {2}", entry.Value.ID, entry.Value.TypeName, entry.Value.Name));

                            // note as done
                            message = string.Format("Successfully imported package '{0}' with {1} items", package.Name, importIdentities.Count);
                            Console.WriteLine(message);
                            LogManager.Log.Info(message);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(string.Format("Failed to import package '{0}' with error: '{1}'", filename, ex.Message));
                            LogManager.Log.Error(ex);
                            errorCode = ErrorCodes.FailedImport;
                        }
                    }
                    else
                    {
                        // Each type switch pairs the concrete type tried first with the
                        // alternative tried second; -raw accepts any StoredItem or IStoredItem
                        // XML.
                        switch (GetTypeName(args, true))
                        {
                            case "-product":
                                DoImportType<Product, IProduct>(filename, ref client, args);
                                break;
                            case "-protocol":
                                DoImportType<Protocol, StyledProtocol>(filename, ref client, args);
                                break;
                            case "-result":
                                DoImportType<Result, IResult>(filename, ref client, args);
                                break;
                            case "-raw":
                                DoImportType<StoredItem, IStoredItem>(filename, ref client, args);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the XML into the current directory as Type_ID_Name.xml, made filename-safe, and
        /// overwrites any file of that name. Objects without a name use "Unnamed", and those
        /// without an ID get a new random GUID, so their exports never replace one another.
        /// </summary>
        private static void DoExport(object container)
        {
            Console.Write("Writing; ");

            string typename = container.GetType().Name;
            string name = (container is INameable) ? (container as INameable).Name : "Unnamed";
            Guid ID = (container is IIdentifiable) ? (container as IIdentifiable).ID : Guid.NewGuid();

            StreamWriter sw = new StreamWriter(
                string.Format("{0}_{1}_{2}.xml", typename, ID, name).ToSafeFilename());

            sw.Write(Serialization.ToXML(container));
            sw.Close();

            Console.WriteLine("Exported.");
        }

        /// <summary>
        /// Chooses the exported form. -raw exports the stored envelope, and so does setting no type
        /// switch. Otherwise each set switch converts the item, and later checks win, so -result
        /// beats -protocol and -protocol beats -product. For -protocol, a Protocol item exports as
        /// Protocol and any other as StyledProtocol. Failures are rethrown after logging, so one
        /// bad ID stops the remaining exports and, under DoList, the rest of the listing.
        /// </summary>
        private static void DoExport(Args args, Guid ID, ref Client client)
        {
            try
            {
                Console.Write(string.Format("Retrieving '{0}', ", ID));
                StoredItem item;
                client.Retrieve(ID, out item);

                Validations.NotNull(item, string.Format("Export failure for '{0}'", ID));

                object exportItem = item;
                if (!args.IsSet("-raw"))
                {
                    if (args.IsSet("-product"))
                        exportItem = item.As<Product>();
                    if (args.IsSet("-protocol"))
						if (item.Is<Protocol>())
							exportItem = item.As<Protocol>();
						else
							exportItem = item.As<StyledProtocol>();
                    if (args.IsSet("-result"))
                        exportItem = item.As<Result>();
                }

                DoExport(exportItem);
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Aborted: {0}", ex.Message));
                LogManager.Log.Error(ex);
                throw;
            }
        }

        private static void DoExport(Args args, ref Client client)
        {
            if (!args.IsSetWithValue("-export"))
                throw new ArgumentException(string.Format("{0} is missing required identifier", "-export"), "-export");

            foreach (string s in args["-export"].Split(new char[] { ',' }))
                DoExport(args, new Guid(s.Trim()), ref client);
        }

        /// <summary>
        /// Blank entries become 0, so "1,,3" gives [1, 0, 3] and an empty value gives [0].
        /// Non-numeric entries throw FormatException.
        /// </summary>
        private static int[] GetIntArray(string Value)
        {
            List<int> array = new List<int>();

            foreach (string s in Value.Split(new char[] { ',' }))
                array.Add((String.IsNullOrWhiteSpace(s)) ? 0 : Convert.ToInt32(s));

            return array.ToArray();
        }

        /// <summary>
        /// One -type covers every parameter of the command. Any type not matched above falls
        /// through to Int32, so a misspelt "float" is treated as int.
        /// </summary>
        private static object GetValue(Args args, IParameter arg)
        {
            switch (args["-type"])
            {
                case "intarray": return GetIntArray(arg.Value.ToString());
                case "time": return TimeSpan.Parse(arg.Value.ToString());
                case "string": return Convert.ToString(arg.Value);
                case "real": return Convert.ToDouble(arg.Value);
                default: return Convert.ToInt32(arg.Value); // int
            }
        }

        /// <summary>
        /// Records the patch as a Patch item whose description lists each parameter, e.g.
        /// "Alpha:speed=5;mode=2;", with the parameters as its tags. An audit entry with the same
        /// description is then written against the product on the -vol volume, or on an empty
        /// volume name when -vol has no value.
        /// </summary>
        private static void CreatePatchRecord(Args args, IIdentifiableName patchFor, ParameterList patchArgs, ref Client client)
        {
            // create description
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("{0}:", patchFor.Name);
            foreach (IParameter i in patchArgs.Values)
                sb.AppendFormat("{0}={1};", i.Name, i.Value);

            // create id
            Guid ID = Guid.NewGuid();

            // create name
            string Name = string.Format("{0} identified as '{1}'", patchFor.Name, patchFor.ID);

            // make and store item
            var item = new StoredItem((object)new Patch() { Name = Name, Description = sb.ToString() });
            // ParentID links the record to the product, so "-list -parent <product guid>" shows
            // its patch history.
            item.Tags = patchArgs;
            item.Name = Name;
            item.ID = ID;
            item.ParentID = patchFor.ID;
            client.Store(item);

            // now audit it
            new ClientAudit(args.IsSetWithValue("-vol") ? args["-vol"] : string.Empty, patchFor.ID, "SAdmin").
                Audit(AuditItemOperationResult.Success, new Identity(), sb.ToString());
        }

        /// <summary>
        /// Retrieves the item, converts it to Product, adds each name=value argument to
        /// DefaultProperties with the -type conversion, writes the data back into the item and
        /// stores it, then adds the patch record. Errors propagate to DoAdmin. With no name=value
        /// arguments, the product is stored unchanged and an empty patch record is still written.
        /// </summary>
        private static void DoPatch(Args args, ref Client client)
        {
            if (!args.IsSetWithValue("-product"))
                throw new ArgumentException(string.Format("{0} is missing required identifier", "-product"), "-product");

            if (!args.IsSetWithValue("-type"))
                throw new ArgumentException(string.Format("{0} is missing required type", "-type"), "-type");

            // get the product
            Guid ID = new Guid(args["-product"]);
            StoredItem item;
            client.Retrieve(ID, out item);
            Product thing = item.As<Product>();
            Console.WriteLine(string.Format("Product '{0}' retrieved, patching;", thing.Name));

            // apply patch
            ParameterList patchArguments = new ParameterList();
            // Every name=value argument is applied as a patch parameter with the same -type
            // conversion. Args keeps the switches and their values apart, so they are not among
            // them.
            foreach (IParameter i in args.Values.Values)
            {
                // A conversion failure throws before anything is stored, so a bad value leaves the
                // product untouched.
                object value = GetValue(args, i);

                // The same value goes into the product defaults and into the list that becomes the
                // patch record's tags and description.
                thing.DefaultProperties.AddAsParameter(i.Name, value);
                patchArguments.AddAsParameter(i.Name, value);
                Console.WriteLine(string.Format("  {0} = '{1}'", i.Name, value));
            }

            // update item
            item.UpdateData(thing);
            Console.WriteLine(string.Format("Product '{0}' updated;", thing.Name));

            // store it
            client.Store(item);

            Console.WriteLine(string.Format("Product '{0}' stored, done.", thing.Name));

            // Now create the patch record
            CreatePatchRecord(args, thing, patchArguments, ref client);
        }

        /// <summary>
        /// Sets creation and modification to the current local time and mirrors it into the
        /// DateTimeModified tag, updating it in place when present so the tag is never duplicated.
        /// </summary>
        private static void RefreshDate(IStoredItem item)
        {
            DateTime modified = DateTime.Now;
            item.TimeCreated = modified;
            item.TimeModified = modified;

            if (item.Tags.ContainsKey("DateTimeModified"))
                item.Tags["DateTimeModified"].Value = modified;
            else
                item.Tags.AddAsParameter("DateTimeModified", modified);
        }

        /// <summary>
        /// Parses without throwing, so "-list abc" filters on Guid.Empty instead of failing.
        /// </summary>
        private static Guid GuidToString(string guidString)
        {
            try
            {
                return new Guid(guidString);
            }
            catch
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Enumerates by the criteria and prints "ID : Name" per hit, running any chained -export
        /// or -del on each. If validation or enumeration throws, the volume's stored types are
        /// listed instead, and the chained actions then run on those type IDs. -reparent runs once
        /// after the loop on the whole result set.
        /// </summary>
        private static void DoList(Args args, EnumerationCriteria criteria, ref Client client)
        {
            try
            {
                Console.WriteLine(string.Format("Enumerating items ({0})...", (string.IsNullOrEmpty(client.VolumeName)) ? "Default" : client.VolumeName));
                StoredIDList items;

                try
                {
                    criteria.Validate();
                    client.Enumerate(criteria, out items);
                }
                catch
                {
                    StorageInfo info;
                    client.GetInfo(out info);
                    items = info.Types;

                    Console.WriteLine("Stored types: ");
                }

                if (items.Count == 0)
                    Console.WriteLine("None.");
                else
                    foreach (StoredID id in items.Values)
                    {
                        Console.WriteLine("{0} : {1}", id.ID, id.Name);

                        // chaining
                        if (args.IsSet("-export"))
                            DoExport(args, id.ID, ref client);
                        if (args.IsSet("-del"))
                            DoRemove(id.ID, ref client);
                    }

                // chaining
                if (args.IsSetWithValue("-reparent"))
                    DoParent(new Guid(args["-reparent"]), items, ref client);
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Aborted: {0}", ex.Message));
                LogManager.Log.Error(ex);
            }
        }

        /// <summary>
        /// Builds the criteria. A -list value selects that single type ID; otherwise the type
        /// switches choose types, and -protocol covers both Protocol and StyledProtocol. -owner
        /// filters on a new Identity and -name on a prefix. -date keeps items modified after the
        /// given date or, with no value, after midnight today.
        /// </summary>
        private static void DoList(Args args, ref Client client)
        {
            EnumerationCriteria ec = new EnumerationCriteria();

            // first check if we're just trying to enumerate one type, as this overrides all explicits
            if (args.IsSetWithValue("-parent"))
            {
                ec.ParentIDs = new IdentifiableList();
                ec.ParentIDs.Add(new Guid(args["-parent"]));
            }

            // main type switches
            ec.TypeIDs = new IdentifiableList();

            // With neither a -list value nor a type switch, TypeIDs stays empty; -raw adds nothing
            // here.
            if (!args.IsSetWithValue("-list"))
            {
                switch (GetTypeName(args, false))
                {
                    case "-product":
                        ec.TypeIDs.Add(StoredItem.GetTypeID(typeof(Product)));
                        break;

                    case "-protocol":
                        ec.TypeIDs.Add(StoredItem.GetTypeID(typeof(Protocol)));
                        ec.TypeIDs.Add(StoredItem.GetTypeID(typeof(StyledProtocol)));
                        break;

                    case "-result":
                        ec.TypeIDs.Add(StoredItem.GetTypeID(typeof(Result)));
                        break;
                }
            }
            else
                ec.TypeIDs.Add(GuidToString(args["-list"]));

            // secondary switches
            if (args.IsSet("-owner"))
                ec.Owner = new Identity();

            if (args.IsSetWithValue("-name"))
                ec.NamePrefix = args["-name"];

            if (args.IsSet("-date"))
            {
                if (args.IsSetWithValue("-date"))
                    ec.ModifiedAfter = DateTime.Parse(args["-date"]);
                else
                    ec.ModifiedAfter = DateTime.Today;
            }

            // do it
            DoList(args, ec, ref client);
        }

        /// <summary>
        /// Makes -copies copies of one item, 1 by default, and stores them in one batch after all
        /// are built. If the item converts to an AuditRecord, fresh audit records are built instead
        /// of clones. Any failure is printed and logged, and nothing is stored.
        /// </summary>
        private static void DoDuplicate(Args args, ref Client client)
        {
            try
            {
                if (!args.IsSetWithValue("-dup"))
                    throw new ArgumentException(string.Format("{0} is missing required identifier", "-dup"), "-dup");

                // A count of 0 or less builds no copies, so only an empty batch reaches
                // StoreBatch.
                int iCount = 1;
                if (args.IsSetWithValue("-copies"))
                    iCount = Convert.ToInt32(args["-copies"]);

                StoredItem original;
                client.Retrieve(new Guid(args["-dup"]), out original);
                string Name = original.Name;

                // Auditing
                // In order to generate unique Audit Items based on the original, it's necessary to
                // fetch the original as the base element, then make the Audit items
                AuditRecord audit = null;
                // Any conversion failure leaves audit null, which selects plain clones below.
                try
                {
                    audit = original.As<AuditRecord>();
                }
                catch { }

                DateTime? date = null;
                if (args.IsSetWithValue("-date"))
                    date = DateTime.Parse(args["-date"]);

                if (args.IsSetWithValue("-name"))
                    if (!string.IsNullOrEmpty(args["-name"]))
                        Name = args["-name"];

                StoredItemList dups = new StoredItemList();
                for (int iIndex = 0; iIndex < iCount; iIndex++)
                {
                    // The date moves one second before each copy: -date 10:00:00 with three copies
                    // gives 10:00:01, 10:00:02 and 10:00:03. Without -date, copies keep the
                    // original timestamps.
                    if (date != null)
                        date = ((DateTime)date).AddSeconds(1);

                    if (audit == null)
                    {
                        // just dup the item, make a new id
                        StoredItem dup = original.Clone<StoredItem>();
                        // The ID comes from the name plus the zero-based index, while display
                        // names count from 1; for "Run", index 0 gets ID input "Run0" and name
                        // "Run copy #1".
                        dup.ID = GuidFactory.FromString(typeof(StoredItem), Name + iIndex);
                        dup.Name = Name + " copy #" + (iIndex + 1);
                        // The Name and DisplayName tags are replaced as well, so tag-based
                        // displays show the copy name instead of the original's.
                        dup.Tags.AddOrReplace(new Parameter() { Name = "Name", Value = dup.Name });
                        dup.Tags.AddOrReplace(new Parameter() { Name = "DisplayName", Value = dup.Name });
                        if (date != null)
                        {
                            dup.TimeCreated = ((DateTime)date);
                            dup.TimeModified = ((DateTime)date);
                            dup.Tags.AddOrReplace(new Parameter() { Name = "DateTimeModified", Value = date });
                        }
                        dups.Add(dup);
                    }
                    else
                    {
                        // the goal is to spew out a load of audit items that will display as if
                        // they were enumerated on their own, rather than as a result of expanding
                        // result or protocol instances
                        AuditRecord record = new AuditRecord()
                        {
                            Identity = audit.Identity,
                            Message = string.Format("{0} {1} {2}", iIndex, audit.Message, DateTime.Now.Ticks),
                            Operation = audit.Operation,
                            Result = audit.Result,
                            TimeStamp = date ?? audit.TimeStamp, // the item timestamp can differ too from the audit record one
                        };
                        // The message holds the index and the current ticks, and the ID is derived
                        // from message plus timestamp, so each record gets its own ID even when
                        // timestamps are equal.
                        record.ID = GuidFactory.FromString(typeof(StoredItem), record.Message + record.TimeStamp.ToString());

                        var auditItem = new StoredItem(record);
                        if (date != null)
                        {
                            auditItem.TimeCreated = ((DateTime)date);
                            auditItem.TimeModified = ((DateTime)date);
                            auditItem.Tags.AddOrReplace(new Parameter() { Name = "DateTimeModified", Value = date });
                        }
                            auditItem.Name = record.ToString();

                        dups.Add(auditItem);
                    }

                    Console.WriteLine("Duplicated {0}, {1}/{2};", Name, iIndex + 1, iCount);
                }

                Console.Write("Storing... ");
                client.StoreBatch(dups);

                Console.WriteLine("Done.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Aborted: {0}", ex.Message));
                LogManager.Log.Error(ex);
            }
        }

        /// <summary>
        /// Opens its own ClientVolume. With a -vol value it registers and/or unregisters that name,
        /// registering first when both are set. With a bare -vol and -list it prints the extended
        /// volume names, and DoAdmin still runs DoList afterwards. Errors go to CLI.WriteLine with
        /// the usage printer, and the connection is closed in finally once created.
        /// </summary>
        private static void DoVolume(Args args)
        {
            ClientVolume client = null;
            try
            {
                // get volume name if specified
                string _volumeName = null;
                if (args.IsSetWithValue("-vol"))
                    _volumeName = args["-vol"];

                client = new ClientVolume();

                // handle (un)register first
                if (_volumeName != null)
                {
                    if (args.IsSet("-reg"))
                    {
                        Console.WriteLine(string.Format("Registering volume '{0}'", _volumeName));
                        client.RegisterVolume(new StorageVolumeParameters(_volumeName));
                    }
                    if (args.IsSet("-unreg"))
                    {
                        Console.WriteLine(string.Format("Unregistering volume '{0}'", _volumeName));
                        client.UnregisterVolume(new StorageVolumeParameters(_volumeName));
                    }
                }
                else
                {
                    if (args.IsSet("-list"))
                        // show list of extended volumes
                        if (client.Volumes != null)
                        {
                            Console.Write("Extended volumes: ");
                            if (client.Volumes.Length > 0)
                            {
                                foreach (string s in client.Volumes)
                                    Console.Write("{0}; ", s);
                                Console.WriteLine();
                            }
                            else
                                Console.WriteLine("None.");
                        }
                }
            }
            catch (Exception ex)
            {
                CLI.WriteLine(ex, new CLI.ShowSyntax(Syntax), LogManager.Log);
            }
            finally
            {
                if (client != null)
                    client.Disconnect();
            }
        }

        /// <summary>
        /// A -vol value limits recovery to that volume; otherwise every volume in the cache is
        /// checked.
        /// </summary>
        private static void DoRebuildCache(Args args)
        {
            string VolumeName = null;
            if (args.IsSetWithValue("-vol"))
                VolumeName = args["-vol"];

            RebuildCache(VolumeName);
        }

        /// <summary>
        /// Repairs the persisted manifest cache in the fixed
        /// CommonApplicationData\Valvabex\Database folder, not the configured one. For each
        /// selected volume with any entry whose TimeModified is DateTime.MinValue, it scans every
        /// collection of the volume file and copies each document's TimeModified into the matching
        /// cache entry. The cache is persisted even when nothing needed repair.
        /// </summary>
        private static void RebuildCache(string VolumeName = null)
        {
            Console.WriteLine("Recovering cache ....");
            string dir = Path.Combine(
                 Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Valvabex",
                "Database");
            ManifestCacheByName manifest;
            if (!ManifestCacheExtensions.TryRecover(dir, out manifest))
            {
                Console.WriteLine("Cannot recover cache from " + dir);
                return;
            }

            foreach (var kvp in manifest.CacheByVolumeName)
                if (kvp.Key == VolumeName || VolumeName == null)
                {
                    // One zero timestamp is enough to rescan the whole file, and the rescan
                    // refreshes every matching entry, not only the zero ones.
                    bool NeedsCaching = kvp.Value.AllItems.Any(i => i.TimeModified == DateTime.MinValue);
                    Console.WriteLine("Volume: " + kvp.Key + " ...");
                    var recoverCount = 0;
                    if (NeedsCaching)
                    {
                        using (var db = new LiteDatabase(BuildConnectionString(kvp.Key)))
                        {
                            foreach (var colName in db.GetCollectionNames())
                                foreach (var doc in db.GetCollection(colName).FindAll())
                                {
                                    var id = (Guid)doc["_id"];
                                    var item = kvp.Value[id];
                                    // Documents with no cache entry are skipped and not counted.
                                    if (item != null)
                                    {
                                        // Read by the property name, the same key
                                        // ConvertToBsonDocument writes.
                                        item.TimeModified = (DateTime)doc[nameof(StoredItem.TimeModified)];
                                        ++recoverCount;
                                    }
                                }
                        }
                        Console.WriteLine(string.Format(" ... {0} cached items recovered", recoverCount));
                    }
                }

            // A failed persist is reported, and the repaired values are not saved to disk.
            if (!manifest.TryPersist(dir))
            {
                Console.WriteLine("Cache recovering failed. " + dir);
                return;
            }
            Console.WriteLine("Cache recovered. " + dir);

        }
    }
}
