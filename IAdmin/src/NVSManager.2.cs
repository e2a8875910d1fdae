/*
 * Reads and writes an instrument's non-volatile storage entries over a Channel, and backs them up
 * to or restores them from an XML file. Each read goes through Get, which sends a request, scans
 * the locked GetNVSVariable result queue for the matching section and index, and records the raw
 * value in exportBuffer. Export serializes that buffer, so a backup holds only entries read
 * earlier by the same manager. Import first calls GetAll and then Export to make a backup, stops
 * if no file was written, and then writes each Section.Index entry of the chosen file back through
 * Set. The typed getters decode Base64 text or parse numbers, and the setters encode a value, send
 * it, and most of them create an audit record.
 */
using Valvabex.Communication;
using Valvabex.Communication.Common;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.ApplicationSettings;
using Valvabex.Generics.Extensions;
using Valvabex.Security.Accounts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Timers;
using Valvabex.Utilities.IAdmin.Properties;
using Valvabex.Generics.Business;
using Valvabex.Utilities.Common;

namespace Valvabex.Utilities.IAdmin {
    internal class NVSManager 
    {
        /// <summary>
        /// Left null by the protected parameterless constructor; only the virtual Get and Set use
        /// it.
        /// </summary>
        readonly Channel channel;
        IStorageHelper storageHelper;
        /// <summary>
        /// Null until InitializeStorageManager succeeds, and set back to null if it throws; the
        /// file dialogs then fall back to a fixed folder and skip saving the last browsed path.
        /// </summary>
        ISettingsHelper nvsBackupSettingsHelper;
        /// <summary>
        /// Collects every raw value Get has read, keyed by the id's string form; nothing in this
        /// class clears it, and Export writes exactly this content.
        /// </summary>
        readonly ParameterList exportBuffer = new ParameterList();
        /// <summary>
        /// Set false at the start of Export and true only after the file is written; Import checks
        /// it to decide whether the restore may go on.
        /// </summary>
        bool lastExportWritten;
        
        public NVSManager(Channel channel) {
            Validations.NotNull(channel, "Inavlid channel for NVS operations");
            this.channel = channel;
        }
        protected NVSManager() { }

        /// <summary>
        /// With show_ui false the given path is used as is, or a generated name when it is blank;
        /// with show_ui true the path only seeds the save dialog, and cancelling returns without
        /// writing.
        /// </summary>
        public void Export(bool show_ui, string export_path) {
            
            lastExportWritten = false;
            if (string.IsNullOrWhiteSpace(export_path))
                export_path = GenerateExportFilename("{0}.nvs");

            if(show_ui) {
                InitializeStorageManager();

                var backupLocation = new SaveFileDialog();
                backupLocation.FileName = (export_path);
                if (nvsBackupSettingsHelper == null)
                    backupLocation.InitialDirectory = @"C:\Exports";
                else
                    backupLocation.InitialDirectory = nvsBackupSettingsHelper.ExportSettings.LastBrowsedExportPath;
                backupLocation.Filter = "Valvabex Instrument Backup (*.nvs)|*.nvs|All files (*.*)|*.*";
                backupLocation.FilterIndex = 1;
                backupLocation.RestoreDirectory = true;
                backupLocation.Title = "SELECT BACKUP LOCATION";

                if (backupLocation.ShowDialog() != DialogResult.OK)
                    return;
                if (nvsBackupSettingsHelper != null)
                {
                    // Remembers the chosen folder so the next dialog, export or import, opens
                    // there.
                    nvsBackupSettingsHelper.ExportSettings.LastBrowsedExportPath = Path.GetDirectoryName(backupLocation.FileName);
                    nvsBackupSettingsHelper.Save();
                }

                export_path = backupLocation.FileName;
            }

            Console.ForegroundColor = System.ConsoleColor.White;
            Console.WriteLine($"Successfully exported to '{export_path}'.");
            File.WriteAllText(export_path, Serialization.ToXML(exportBuffer));
            lastExportWritten = true;
            // The audit record is created only after the write succeeds; an IO exception from
            // WriteAllText skips it and leaves lastExportWritten false.
            AuditRecordManager.Create(Resources.AuditOperationExportNVS, export_path);

            if (show_ui)
                System.Windows.MessageBox.Show($"Successfully exported to '{export_path}'.", "Backup Complete...", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// If exportBuffer holds "InstrumentVariables.0", its Base64 value is decoded as UTF-8 and
        /// put after "Backup"; e.g. decoded "X" with "{0}.nvs" gives "BackupX_{0}.nvs", and {0} is
        /// then replaced by the current date and time before ToSafeFilename. With no such entry
        /// only the time and ".nvs" remain; a decode failure gives the "Backup_" prefix.
        /// </summary>
        string GenerateExportFilename(string FormatWith = "{0}.nvs") {
            try
            {
                IParameter p;
                if (exportBuffer.TryGetValue("InstrumentVariables.0", out p))
                {
                    var decoded = Encoding.UTF8.GetString(Base64.Decode(p.AsString));
                    FormatWith = "Backup" + decoded + "_" + FormatWith;
                }
            }
            catch
            {
                FormatWith = "Backup_" + FormatWith;
            }
            return string.Format(FormatWith, DateTime.Now.ToString()).ToSafeFilename();
        }

        /// <summary>
        /// Throws when no reply for this id is found; the returned raw string is also stored in
        /// exportBuffer.
        /// </summary>
        protected virtual string Get(NonVolatileStorageID id) {
            ResultBufferParsedParameters resultBuffer = null;
            try {
                channel.SendAndWaitForCompletion(new GetNonVolatileStorage(id));
                // The queue stays locked until the finally block, so the scan and the re-add below
                // happen without other readers of this queue type.
                resultBuffer = channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.GetNVSVariable);

                ResultBufferNVSDataParser p;
                List<string> restorable = new List<string>();
                string ret = null;
                // The loop ends on the matching reply, or when Dequeue yields nothing or an item
                // that is not an NVS data parser.
                while ((p = resultBuffer.Dequeue() as ResultBufferNVSDataParser) != null) {
                    if (p.FirmwareSection == (int)id.Section && p.Index == id.Index) {
                        ret = p.Value;
                        break;
                    }
                    // Replies for other ids are kept as raw text so they can be put back rather
                    // than lost.
                    restorable.Add(p.ToParse);
                }
                // Items still queued after the match are not touched; only the dequeued
                // non-matching ones are re-added.
                resultBuffer.Add(restorable);

                if (ret == null)
                    throw new ArgumentNullException("Not found");
                exportBuffer.AddAsParameter(id.ToString(), ret);
                return ret;
            }
            finally {
                // The null check covers an exception thrown before a queue was obtained.
                resultBuffer?.Unlock();
            }
        }

        /// <summary>
        /// Reads the fixed entries in this order and then every payload page; each read also lands
        /// in exportBuffer, which is why Import calls this before Export. The page count is read
        /// twice, once here and once inside GetData.
        /// </summary>
        public Dictionary<NonVolatileStorageID, object> GetAll(string path = null) {
            var m = new Dictionary<NonVolatileStorageID, object>();
            object t = null;
            NonVolatileStorageID id = null;

            t = GetTimeout(out id); m.Add(id, t);
            t = GetSerialNumber(out id); m.Add(id, t);
            t = GetName(out id); m.Add(id, t);
            t = GetRuntime(out id); m.Add(id, t);
            t = GetServiceDate(out id); m.Add(id, t);
            t = GetPartNumber(out id); m.Add(id, t);
            t = GetPayloadCRC(out id); m.Add(id, t);
            t = GetDataPageCount(out id); m.Add(id, t);

            foreach (var d in GetData(path))
                m.Add(d.Key, d.Value);
            return m;
        }

        /// <summary>
        /// Reads the page count, then pages 0 to count-1 of the Payload section, e.g. count 3 reads
        /// pages 0, 1 and 2. If the count does not parse, no page is read and the dictionary is
        /// empty.
        /// </summary>
        public Dictionary<NonVolatileStorageID, string> GetData(string path = null)
        {
            var m = new Dictionary<NonVolatileStorageID, string>();
            int data_count = 0;
            if (int.TryParse(Get(new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.DataLength }), out data_count)) {
                StringBuilder sb = new StringBuilder();
                for (var i = 0; i < data_count; i++) {
                    var nvsId = new NonVolatileStorageID() { Section = Section.Payload, Index = i };
                    var data = Get(nvsId);
                    sb.Append(data);
                    m.Add(nvsId, data);
                }
                if (! string.IsNullOrWhiteSpace(path)) {
                    // The pages are joined before decoding, so together they form one Base64
                    // string of compressed data; it is decoded, inflated and written as UTF-8
                    // text.
                    var inflated = Encoding.UTF8.GetString(Compression.Inflate(Base64.Decode(sb.ToString())));
                    File.WriteAllText(path, inflated);
                    Console.WriteLine($"Payload data exported to {path}, {inflated.Length} bytes written");
                }
            }

            return m;
        }

        /// <summary>
        /// A value that does not parse returns 0, because TryParse overwrites the initial -1 on
        /// failure.
        /// </summary>
        public int GetDataPageCount(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.DataLength };
            var value = Get(id);
            int count = -1;
            int.TryParse(value, out count);
            return count;
        }

        /// <summary>
        /// Decodes the stored Base64 as UTF-8, the reverse of the encoding SetName applies.
        /// </summary>
        public string GetName(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.Name };
            var value = Get(id);
            return Encoding.UTF8.GetString(Base64.Decode(value));
        }

        public string GetPartNumber(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.PartNumber };
            var value = Get(id);
            return Encoding.UTF8.GetString(Base64.Decode(value));
        }

        /// <summary>
        /// Parsed as a long; an unparsable value returns 0 since TryParse overwrites the -1.
        /// </summary>
        public long GetPayloadCRC(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.DataCrc };
            var value = Get(id);
            long crc = -1;
            long.TryParse(value, out crc);
            return crc;
        }

        /// <summary>
        /// Returns the stored number as unsigned flags; a negative or non-numeric value returns 0.
        /// </summary>
        public uint GetRuntime(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.RunTimeGroup2 };
            var value = Get(id);
            uint flags = 0;
            uint.TryParse(value, out flags);
            return flags;
        }

        /// <summary>
        /// Decodes the stored Base64 as UTF-8, matching what SetSerialNumber writes.
        /// </summary>
        public string GetSerialNumber(out NonVolatileStorageID id)
        {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.SerialNumber };
            var value = Get(id);
            return Encoding.UTF8.GetString(Base64.Decode(value));
        }

        /// <summary>
        /// SetServiceDate writes the ToShortBinary form of a date to this id; the parsed integer is
        /// handed to FromShortBinary.
        /// </summary>
        public DateTime GetServiceDate(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.ServiceDate };
            var value = Get(id);
            int datshort = -1;
            int.TryParse(value, out datshort);
            return datshort.FromShortBinary();
        }

        /// <summary>
        /// Unlike the other getters this entry is in Section.System; an unparsable value returns 0.
        /// </summary>
        public short GetTimeout(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID() { Section = Section.System, Index = (int)SystemSections.Name.CommsTimeOut };
            var value = Get(id);
            short to = -1;
            short.TryParse(value, out to);
            return to;
        }

        /// <summary>
        /// data_export_path is passed on to GetAll, so the pre-import backup can also write the
        /// inflated payload text to that file.
        /// </summary>
        public void Import(bool show_ui, string nvs_import_path, string data_export_path = null) {
            if(show_ui) {
                InitializeStorageManager();
                var restoreLocation = new OpenFileDialog() {
                    FileName = nvs_import_path,
                    InitialDirectory = nvsBackupSettingsHelper?.ExportSettings?.LastBrowsedExportPath ?? @"C:\Exports",
                    Filter = "Valvabex Instrument Backup (*.nvs)|*.nvs|All files (*.*)|*.*",
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    Title = "SELECT IMPORT FILE"
                };

                if (restoreLocation.ShowDialog() != DialogResult.OK)
                    return;
                if (nvsBackupSettingsHelper != null)
                {
                    nvsBackupSettingsHelper.ExportSettings.LastBrowsedExportPath = Path.GetDirectoryName(restoreLocation.FileName);
                    nvsBackupSettingsHelper.Save();
                }
                nvs_import_path = restoreLocation.FileName;
            }


            // Checked after the dialog, so a cancelled dialog returns before it and a blank path
            // from a non-UI caller throws here.
            Validations.NotNullNorEmpty(nvs_import_path, "Invalid NVS file import path");

            Console.ForegroundColor = System.ConsoleColor.White;

            // STEP1: Create automatic backup for safety before import
            Console.WriteLine($"Creating a backup:");
            // Reading everything first fills exportBuffer so the backup written next holds the
            // instrument's current values.
            GetAll(data_export_path);
            // With show_ui true this opens the save dialog again; cancelling it returns from
            // Export without writing a backup, and the import below is then skipped.
            Export(show_ui, GenerateExportFilename("BackupOnImport_{0}.nvs"));
            if (!lastExportWritten)
                return;

            // STEP 2: Import NVS 
            Console.WriteLine();
            Console.WriteLine($"Importing from '{nvs_import_path}':");
            var fromFile = Serialization.FromXML<ParameterList>(File.ReadAllText(nvs_import_path));
            foreach(var kvp in fromFile) {
                // Keys must split into exactly two parts, e.g. "Payload.3" becomes Section.Payload
                // with index 3; other keys are skipped.
                var nvsSection = kvp.Key.Split('.');
                if (nvsSection.Length != 2) continue;
                // A non-numeric index makes Convert.ToInt16 throw and stops the import part way
                // through.
                var index = Convert.ToInt16(nvsSection[1]);
                Section se;
                Enum.TryParse(nvsSection[0], out se);
                Set(new NonVolatileStorageID() { Index = index, Section = se }, kvp.Value.Value);
            }
            // The audit record is created only after every entry has been sent.
            AuditRecordManager.Create(Resources.AuditOperationImportNVS, nvs_import_path);
            Console.WriteLine();
            Console.WriteLine("Done. powercycle your instrument.");

            if (show_ui)
                System.Windows.MessageBox.Show("Done. Please powercycle your instrument.", "Restore Complete...", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Creates the settings helper once, under the "NVSBackup" name; later calls reuse it.
        /// </summary>
        protected virtual void InitializeStorageManager()
        {
            try
            {
                if (nvsBackupSettingsHelper == null)
                {
                    nvsBackupSettingsHelper = new SettingsHelper();
                    storageHelper = new ClientCore.StorageHelper(null);
                    nvsBackupSettingsHelper.Initialize(storageHelper, "NVSBackup");
                }
            }
            catch (Exception e)
            {
                nvsBackupSettingsHelper = null;
                LogManager.Log.Warn("Unable to initialize storage helper", e);
            }
        }

        /// <summary>
        /// Requires the service account before anything is sent; only the section is set, so the
        /// index keeps its default, and the value sent is null.
        /// </summary>
        public NonVolatileStorageID Reset() {
            AccountManager.AssertValvabexServiceAccount();
            var id = new NonVolatileStorageID() {
                Section = Section.USER1
            };
            Set(id, null);
            AuditRecordManager.Create(Resources.AuditOperationResetNVS, Resources.AuditOperationResetNVS);
            return id;
        }

        /// <summary>
        /// Sends one write and waits for completion; no reply value is read back.
        /// </summary>
        protected virtual void Set(NonVolatileStorageID Id, object Value) {
            var command = new SetNonVolatileStorageData(Id, Value);
            channel.SendAndWaitForCompletion(command);
        }

        /// <summary>
        /// Blank names are rejected before anything is sent; the audit record stores the Base64
        /// form, not the plain name.
        /// </summary>
        public NonVolatileStorageID SetName(string name) {
            Validations.NotNullNorWhiteSpace(name, "Invalid NVS instrument name");
            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.Name
            };
            name = Base64.Encode(Encoding.UTF8.GetBytes(name));
            Set(id, name);
            AuditRecordManager.Create(Resources.AuditOperationInstrumentName, name);
            return id;
        }

        /// <summary>
        /// Writes 0 to the data CRC and then to the page count, returning both ids in that order;
        /// no audit record is created.
        /// </summary>
        public List<NonVolatileStorageID> SetData() {
            List<NonVolatileStorageID> nvsIds = new List<NonVolatileStorageID>();

            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables,
                Index = (int)SystemSections.Name.DataCrc
            }; nvsIds.Add(id);
            Set(id, 0);

            id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables,
                Index = (int)SystemSections.Name.DataLength
            };
            nvsIds.Add(id);
            Set(id, 0);

            return nvsIds;
        }
        /// <summary>
        /// Sets only the page count; the payload pages and CRC are left as they are.
        /// </summary>
        public NonVolatileStorageID SetDataPageCount(int count) {
            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables,
                Index = (int)SystemSections.Name.DataLength
            };
            Set(id, count);
            AuditRecordManager.Create(Resources.AuditOperationPageCount, count.ToString());
            return id;
        }

        public NonVolatileStorageID SetPartNumber(string part_number) {
            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables, Index = (int)SystemSections.Name.PartNumber
            };
            // Stored as Base64 of its UTF-8 bytes, which GetPartNumber decodes.
            part_number = Base64.Encode(Encoding.UTF8.GetBytes(part_number));
            Set(id, part_number);
            AuditRecordManager.Create(Resources.AuditOperationPartNumber, part_number);
            return id;
        }

        public NonVolatileStorageID SetRuntime(uint flags) {
            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables,
                Index = (int)SystemSections.Name.RunTimeGroup2
            };
            Set(id, flags);
            // The flags are audited as their decimal text.
            AuditRecordManager.Create(Resources.AuditOperationRuntimeFlags, flags.ToString());
            return id;
        }

        public NonVolatileStorageID SetSerialNumber(string serial_number) {
            Validations.NotNullNorWhiteSpace(serial_number, "Invalid NVS serial number");
            // Encoded before the audit call, so the audit record holds the Base64 text.
            serial_number = Base64.Encode(Encoding.UTF8.GetBytes(serial_number));
            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables,
                Index = (int)SystemSections.Name.SerialNumber
            };
            Set(id, serial_number);
            AuditRecordManager.Create(Resources.AuditOperationSerialNumber, serial_number);
            return id;
        }

        public NonVolatileStorageID SetServiceDate(DateTime date) {
            var id = new NonVolatileStorageID() {
                Section = Section.InstrumentVariables,
                Index = (int)SystemSections.Name.ServiceDate
            };
            // Stores the ToShortBinary form of the date; unlike most setters no audit record is
            // created.
            Set(id, date.ToShortBinary());
            return id;
        }

        /// <summary>
        /// Writes to Section.System, the same id GetTimeout reads.
        /// </summary>
        public NonVolatileStorageID SetTimeout(short timeout) {
            var id = new NonVolatileStorageID() {
                Section = Section.System, Index = (int)SystemSections.Name.CommsTimeOut
            };
            Set(id, timeout);
            AuditRecordManager.Create(Resources.AuditOperationTimeout, timeout.ToString());
            return id;
        }
    }
}
