/*
 * Reads and writes an instrument's non-volatile storage over a Channel, one NonVolatileStorageID
 * (a section and an index) at a time, and saves it to or restores it from .nvs XML files. Every
 * value read through Get is also recorded in exportBuffer, so Export saves whatever earlier reads
 * collected, and GetAll is what fills it with a full set. Import chains the steps: it reads
 * everything, exports that as a safety backup, and only then writes each entry of the chosen file
 * back with Set. Text fields travel as Base64-encoded UTF-8, and most writes are logged through
 * AuditRecordManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Valvabex.Communication;
using Valvabex.Communication.Structures;

using Valvabex.Generics;
using Valvabex.Generics.ApplicationSettings;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Parameters;

using Valvabex.Products;

using Valvabex.Security.Accounts;
using Valvabex.Utilities.Common;

using Valvabex.ClientCore;
using Valvabex.Utilities.IAdmin.Properties;

namespace Valvabex.Utilities.IAdmin {
    class NVSManager {
        readonly Channel channel;
        /// <summary>
        /// Holds one parameter per value read by Get, keyed by the id's string form; Export
        /// serializes this list as it stands, so an export made before any read has no values in
        /// it.
        /// </summary>
        readonly ParameterList exportBuffer = new ParameterList();
        IStorageHelper storageHelper;
        ISettingsHelper nvsBackupSettingsHelper;
        /// <summary>
        /// Becomes true only after Export has written its file; Import clears it first and checks
        /// it afterwards, so cancelling the save dialog stops the import before anything is sent to
        /// the instrument.
        /// </summary>
        bool exportWritten;

        public NVSManager(Channel channel) {
            // Get and Set send every request through this channel, so a null one is rejected here
            // rather than at the first read or write.
            Validations.NotNull<Channel>(channel, "Inavlid channel for NVS operations");
            this.channel = channel;
        }

        /// <summary>
        /// Leaves channel null; Get and Set are the only methods that use it, so a subclass made
        /// this way must override both to exchange values.
        /// </summary>
        protected NVSManager() {
        }

        public void Export(bool show_ui, string export_path) {
            // A blank path is replaced by a generated name, which carries the instrument name only
            // if exportBuffer already holds the InstrumentVariables.0 entry.
            if (string.IsNullOrWhiteSpace(export_path)) {
                export_path = GenerateExportFilename();
            }
            if (show_ui) {
                // Creates the settings helper lazily; if that fails it stays null and the dialog
                // falls back to the fixed folder below.
                InitializeStorageManager();

                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.FileName = export_path;
                if (nvsBackupSettingsHelper == null) {
                    sfd.InitialDirectory = @"C:\Exports";
                } else {
                    sfd.InitialDirectory = nvsBackupSettingsHelper.ExportSettings.LastBrowsedExportPath;
                }
                sfd.Filter = "Valvabex Instrument Backup (*.nvs)|*.nvs|All files (*.*)|*.*";
                sfd.FilterIndex = 1;
                sfd.RestoreDirectory = true;
                sfd.Title = "SELECT BACKUP LOCATION";

                var dialogResult = sfd.ShowDialog();
                // Cancelling returns before any file is written, leaving exportWritten unchanged,
                // which is how Import learns the backup was not saved.
                if (dialogResult != System.Windows.Forms.DialogResult.OK) {
                    return;
                }

                if (nvsBackupSettingsHelper != null) {
                    // Only the folder is remembered, so the next dialog opens there while the file
                    // name is generated afresh.
                    nvsBackupSettingsHelper.ExportSettings.LastBrowsedExportPath = Path.GetDirectoryName(sfd.FileName);
                    nvsBackupSettingsHelper.Save();
                }
                export_path = sfd.FileName;
            }

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine($"Successfully exported to '{export_path}'.");
            // File.WriteAllText replaces any existing file; if it throws, neither the flag nor the
            // audit record below is set.
            File.WriteAllText(export_path, Serialization.ToXML(exportBuffer));
            exportWritten = true;
            AuditRecordManager.Create(Resources.AuditOperationExportNVS, export_path, AuditItemOperationResult.Success);

            if (show_ui) {
                ShowInformation($"Successfully exported to '{export_path}'.", "Backup Complete...");
            }
        }

        /// <summary>
        /// The WPF message box, kept apart so Export and Import run where WPF cannot be loaded
        /// (Mono compiles a whole method, and every type it names, before running it).
        /// </summary>
        static void ShowInformation(string text, string caption) {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Builds the file name from a format with one {0} slot for the current time. With the
        /// InstrumentVariables.0 entry decoding to ABC, the default becomes BackupABC_{0}.nvs;
        /// without that entry it stays {0}.nvs; if decoding throws it becomes Backup_{0}.nvs. The
        /// time comes from DateTime.Now.ToString(), and the result goes through ToSafeFilename.
        /// </summary>
        string GenerateExportFilename(string FormatWith = "{0}.nvs") {
            try {
                IParameter pv;
                if (exportBuffer.TryGetValue("InstrumentVariables.0", out pv)) {
                    var bytes = Base64.Decode(pv.AsString);
                    string instrument_name = Encoding.UTF8.GetString(bytes);
                    FormatWith = "Backup" + instrument_name + "_" + FormatWith;
                }
            } catch (Exception) {
                FormatWith = "Backup_" + FormatWith;
            }
            return string.Format(FormatWith, DateTime.Now.ToString()).ToSafeFilename();
        }

        /// <summary>
        /// Requests one value and waits for completion, then searches the locked NVS result queue
        /// for the reply whose section and index match the id, records it in exportBuffer and
        /// returns it.
        /// </summary>
        protected virtual string Get(NonVolatileStorageID id) {
            ResultBufferParsedParameters parsed_result_queue_data = null;
            try {
                channel.SendAndWaitForCompletion(new Communication.Structures.GetNonVolatileStorage(id));
                parsed_result_queue_data = channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.NVSVariable);

                ResultBufferNVSDataParser parsed_data;
                List<string> top_to_added_back = new List<string>();
                string value = null;
                // Entries for other ids are taken out while searching, so they are kept in order
                // to be put back.
                while ((parsed_data = parsed_result_queue_data.Dequeue() as ResultBufferNVSDataParser) != null) {
                    if (parsed_data.FirmwareSection == (int)id.Section && parsed_data.Index == id.Index) {
                        value = parsed_data.Value;
                        break;
                    } else {
                        top_to_added_back.Add(parsed_data.ToParse);
                    }
                }

                // Returns the non-matching entries to the queue so other readers still find them;
                // this runs whether or not a match was found.
                parsed_result_queue_data.Add(top_to_added_back);

                if (value == null) {
                    // A missing reply throws, so in GetAll the first unread value ends the whole
                    // backup.
                    throw new ArgumentNullException("Not found");
                }

                this.exportBuffer.AddAsParameter(id.ToString(), value);

                return value;
            } finally {
                // Releases the queue on every path; the null check covers a send that threw before
                // the queue was locked.
                parsed_result_queue_data?.Unlock();
            }
        }

        /// <summary>
        /// Reads the fixed fields one after another, then every data page, so exportBuffer holds a
        /// complete set afterwards. Dictionary.Add throws on a repeated id; the fixed ids are
        /// distinct and the pages use another section. When path is given, GetData also writes the
        /// unpacked payload there.
        /// </summary>
        public Dictionary<NonVolatileStorageID, object> GetAll(string path = null) {
            var backup = new Dictionary<NonVolatileStorageID, object>();

            object data = null;
            NonVolatileStorageID id = null;

            // Grab Timeout
            data = this.GetTimeout(out id);
            backup.Add(id, data);

            // Grab serial #
            data = this.GetSerialNumber(out id);
            backup.Add(id, data);

            // Grab instrument name
            data = this.GetName(out id);
            backup.Add(id, data);

            // Grab runtime
            data = this.GetRuntime(out id);
            backup.Add(id, data);

            // Grab service date
            data = this.GetServiceDate(out id);
            backup.Add(id, data);

            // Grab Part #
            data = this.GetPartNumber(out id);
            backup.Add(id, data);

            // Grab CRC
            data = this.GetPayloadCRC(out id);
            backup.Add(id, data);

            // Grab Data page
            data = this.GetDataPageCount(out id);
            backup.Add(id, data);

            // Grab Gsp Set Flags
            data = this.GetGspSetFlag(out id);
            backup.Add(id, data);

            // Grab Data
            foreach (var item in this.GetData(path)) {
                backup.Add(item.Key, item.Value);
            }

            return backup;
        }

        /// <summary>
        /// Reads the page count from InstrumentVariables index 10, then pages 0 to count-1 from
        /// SoftwareStorage; a count of 3 reads pages 0, 1 and 2. If the count does not parse as an
        /// integer, no page is read and the result is empty.
        /// </summary>
        public Dictionary<NonVolatileStorageID, string> GetData(string path = null) {
            Dictionary<NonVolatileStorageID, string> backup = new Dictionary<NonVolatileStorageID, string>();

            int page_count = 0;
            var page_count_id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 10 };
            if (Int32.TryParse(this.Get(page_count_id), out page_count)) {
                // The pages are parts of one Base64 string, so they are joined in index order
                // before decoding.
                StringBuilder payload = new StringBuilder();
                for (int i = 0; i < page_count; ++i) {
                    var id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.SoftwareStorage, Index = i };
                    var data = this.Get(id);
                    payload.Append(data);
                    backup.Add(id, data);
                }
                if (!string.IsNullOrWhiteSpace(path)) {
                    // Base64-decodes the joined pages, inflates them and writes the result as
                    // UTF-8 text; this only happens when at least the count parsed.
                    string data = Encoding.UTF8.GetString(Compression.Inflate(Base64.Decode(payload.ToString())));
                    File.WriteAllText(path, data);
                    Console.WriteLine($"Payload data exported to {path}, {data.Length} bytes written");
                }
            }
            return backup;
        }

        /// <summary>
        /// TryParse writes 0 when it fails, so an unparsable count returns 0, not -1; the same
        /// holds for the other numeric getters below.
        /// </summary>
        public int GetDataPageCount(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 10 };
            string data = this.Get(id);
            int count = -1;
            int.TryParse(data, out count);
            return count;
        }

        /// <summary>
        /// The instrument name is stored as Base64 of its UTF-8 bytes; SetName writes it in the
        /// same form.
        /// </summary>
        public string GetName(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 1 };
            string data = this.Get(id);
            var bytes = Base64.Decode(data);
            return Encoding.UTF8.GetString(bytes);
        }

        public string GetPartNumber(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 15 };
            string data = this.Get(id);
            var bytes = Base64.Decode(data);
            return Encoding.UTF8.GetString(bytes);
        }

        public long GetPayloadCRC(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 9 };
            string data = this.Get(id);
            long crc = -1;
            long.TryParse(data, out crc);
            return crc;
        }

        /// <summary>
        /// Returns 0 for text that does not parse as a long.
        /// </summary>
        public long GetGspSetFlag(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 14 };
            string data = this.Get(id);
            long flag;
            long.TryParse(data, out flag);
            return flag;
        }

        public uint GetRuntime(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 7 };
            string data = this.Get(id);
            UInt32 flags = 0;
            UInt32.TryParse(data, out flags);
            return flags;
        }

        public string GetSerialNumber(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 0 };
            string data = this.Get(id);
            var bytes = Base64.Decode(data);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The stored integer is turned into a date with FromShortBinary, the counterpart of
        /// ToShortBinary used by SetServiceDate.
        /// </summary>
        public DateTime GetServiceDate(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = 8 };
            string data = this.Get(id);
            int raw_value = -1;
            Int32.TryParse(data, out raw_value);
            return raw_value.FromShortBinary();
        }

        public short GetTimeout(out NonVolatileStorageID id) {
            id = new NonVolatileStorageID { Section = Valvabex.Communication.Structures.Section.CommunicationParameters, Index = 0 };
            string data = this.Get(id);
            short timeout = -1;
            Int16.TryParse(data, out timeout);
            return timeout;
        }

        /// <summary>
        /// Restores storage from an .nvs file. Before writing anything it reads the instrument's
        /// current values and saves them as a BackupOnImport file; if that backup is not written,
        /// nothing is imported. data_export_path, if set, also receives the unpacked payload during
        /// that read.
        /// </summary>
        public void Import(bool show_ui, string nvs_import_path, string data_export_path = null) {
            if (show_ui) {

                InitializeStorageManager();

                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.FileName = nvs_import_path;
                ofd.InitialDirectory = nvsBackupSettingsHelper?.ExportSettings?.LastBrowsedExportPath ?? @"C:\Exports";
                ofd.Filter = "Valvabex Instrument Backup (*.nvs)|*.nvs|All files (*.*)|*.*";
                ofd.FilterIndex = 1;
                ofd.RestoreDirectory = true;
                ofd.Title = "SELECT IMPORT FILE";

                var dialogResult = ofd.ShowDialog();
                if (dialogResult != System.Windows.Forms.DialogResult.OK) {
                    return;
                }

                if (nvsBackupSettingsHelper != null) {
                    nvsBackupSettingsHelper.ExportSettings.LastBrowsedExportPath = Path.GetDirectoryName(ofd.FileName);
                    nvsBackupSettingsHelper.Save();
                }
                nvs_import_path = ofd.FileName;
            }

            // Checked after the dialog, so without UI the caller must supply the path.
            Validations.NotNullNorEmpty(nvs_import_path, "Invalid NVS file import path");

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Creating a backup:");
            // Fills exportBuffer so the backup written next holds the instrument's present
            // contents.
            var backup = this.GetAll(data_export_path);

            exportWritten = false;
            // The name now includes the instrument name, because GetAll has read the
            // InstrumentVariables.0 entry.
            this.Export(show_ui, GenerateExportFilename("BackupOnImport_{0}.nvs"));
            if (!exportWritten) {
                return;
            }

            Console.WriteLine($"{Environment.NewLine}Importing from '{nvs_import_path}':");

            // Entries are keyed as Get stores them, such as InstrumentVariables.0, that is a
            // section name and an index joined by a dot.
            ParameterList storage = Serialization.FromXML<ParameterList>(File.ReadAllText(nvs_import_path));
            foreach (var item in storage) {
                var keys = item.Key.Split('.');
                // Keys that do not split into exactly two parts are passed over.
                if (keys.Length == 2) {
                    // Convert.ToInt16 throws on non-numeric text or values outside the short
                    // range, which ends the import with earlier entries already written.
                    int id = Convert.ToInt16(keys[1]);
                    Section section;
                    // When the name is not a Section member, TryParse leaves section at the enum's
                    // default value and the entry is still written.
                    Enum.TryParse(keys[0], out section);
                    // Writes the stored value as it is, so encoded fields go back in the encoded
                    // form they were read in.
                    this.Set(new NonVolatileStorageID { Index = id, Section = section }, item.Value.Value);
                }
            }

            AuditRecordManager.Create(Resources.AuditOperationImportNVS, nvs_import_path, AuditItemOperationResult.Success);

            Console.WriteLine($"{Environment.NewLine}Done. powercycle your instrument.");

            if (show_ui) {
                ShowInformation("Done. Please powercycle your instrument.", "Restore Complete...");
            }
        }

        /// <summary>
        /// Sets up the settings helper only once; on failure it is left null so the dialogs use
        /// their fallback folder, and the warning is logged instead of thrown.
        /// </summary>
        protected virtual void InitializeStorageManager() {
            try {
                if (nvsBackupSettingsHelper == null) {
                    this.nvsBackupSettingsHelper = new SettingsHelper();
                    this.storageHelper = new StorageHelper();
                    nvsBackupSettingsHelper.Initialize(storageHelper, "NVSBackup");
                }
            } catch (Exception ex) {
                nvsBackupSettingsHelper = null;
                LogManager.Log.Warn("Unable to initialize storage helper", ex);
            }
        }

        /// <summary>
        /// Asks the instrument to restore its default storage by writing a null value to the
        /// SettingNVSDefaults section, then logs an audit record and returns the id used.
        /// </summary>
        public NonVolatileStorageID Reset() {
            // Throws unless the current account is a Valvabex service account, so nothing is sent
            // otherwise.
            AccountManager.AssertValvabexServiceAccount(); // YOU CAN"T DO THIS IF YOU'RE NOT VALVABEX.

            // Index is not set, so the request uses the type's default index.
            NonVolatileStorageID reset_call_id = new NonVolatileStorageID { Section = Section.SettingNVSDefaults };

            this.Set(reset_call_id, null);

            AuditRecordManager.Create(Resources.AuditOperationResetNVS, Resources.AuditOperationResetNVS, AuditItemOperationResult.Success);

            return reset_call_id;
        }

        /// <summary>
        /// Sends one value and blocks until the channel reports completion; unlike Get, it does not
        /// touch exportBuffer.
        /// </summary>
        protected virtual void Set(NonVolatileStorageID Id, object Value) {
            var value = new SetNonVolatileStorageData(Id, Value);
            channel.SendAndWaitForCompletion(value);
        }

        public NonVolatileStorageID SetName(string name) {
            Validations.NotNullNorWhiteSpace(name, "Invalid NVS instrument name");
            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 1 };
            // Stored as Base64 of the UTF-8 bytes to match GetName, and the audit record logs this
            // encoded form.
            name = Base64.Encode(Encoding.UTF8.GetBytes(name));
            this.Set(id, name);
            AuditRecordManager.Create(Resources.AuditOperationInstrumentName, name, AuditItemOperationResult.Success);
            return id;
        }

        /// <summary>
        /// Writes 0 to the payload CRC (index 9) and the page count (index 10) and returns both ids
        /// in that order; no audit record is made here.
        /// </summary>
        public List<NonVolatileStorageID> SetData() {
            var ids = new List<NonVolatileStorageID>();

            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 9 };
            ids.Add(id);
            this.Set(id, 0);

            id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 10 };
            ids.Add(id);
            this.Set(id, 0);

            return ids;
        }

        /// <summary>
        /// Changes only the count that GetData reads; the pages themselves are not written.
        /// </summary>
        public NonVolatileStorageID SetDataPageCount(int count) {
            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 10 };
            this.Set(id, count);
            AuditRecordManager.Create(Resources.AuditOperationPageCount, count.ToString(), AuditItemOperationResult.Success);
            return id;
        }

        public NonVolatileStorageID SetPartNumber(string part_number) {
            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 15 };
            // Unlike the name and serial number, the part number is not checked first, so a null
            // value fails inside the encoding rather than in a validation.
            part_number = Base64.Encode(Encoding.UTF8.GetBytes(part_number));
            this.Set(id, part_number);
            AuditRecordManager.Create(Resources.AuditOperationPartNumber, part_number, AuditItemOperationResult.Success);
            return id;
        }

        public NonVolatileStorageID SetRuntime(uint flags) {
            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 7 };
            this.Set(id, flags);
            AuditRecordManager.Create(Resources.AuditOperationRuntimeFlags, flags.ToString(), AuditItemOperationResult.Success);
            return id;
        }

        public NonVolatileStorageID SetSerialNumber(string serial_number) {
            Validations.NotNullNorWhiteSpace(serial_number, "Invalid NVS serial number");
            serial_number = Base64.Encode(Encoding.UTF8.GetBytes(serial_number));
            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 0 };
            this.Set(id, serial_number);
            AuditRecordManager.Create(Resources.AuditOperationSerialNumber, serial_number, AuditItemOperationResult.Success);
            return id;
        }

        /// <summary>
        /// The date is packed with ToShortBinary, which GetServiceDate reverses; no audit record is
        /// made for this write.
        /// </summary>
        public NonVolatileStorageID SetServiceDate(DateTime date) {
            var id = new NonVolatileStorageID { Section = Section.InstrumentVariables, Index = 8 };
            this.Set(id, date.ToShortBinary());
            return id;
        }

        public NonVolatileStorageID SetTimeout(short timeout) {
            // The timeout is the only value kept in the CommunicationParameters section, at index
            // 0, where GetTimeout reads it.
            var id = new NonVolatileStorageID { Section = Section.CommunicationParameters, Index = 0 };
            this.Set(id, timeout);
            AuditRecordManager.Create(Resources.AuditOperationTimeout, timeout.ToString(), AuditItemOperationResult.Success);
            return id;
        }
    }
}
