// Job S3 (Ares part): stores an extraction run report in the AresCSC48 volume, as the instrument app does at the
// end of a run, then exports it through the Result Manager with each installed exporter (Tsv, Pdf, Excel).
// Run from the repo root with the services up (see the README):
//   MONO_IOMAP=all csharp -lib:001_ValvabexInstrumentsAres/bin/Debug -r:... tests/Ares.Tests/Jobs/ExportReport.csx
AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", System.IO.Path.GetFullPath("tests/Ares.Tests/Jobs/ResultManagerClient.config"));
using Valvabex.ClientCore;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;

var run = new ProtocolRunInfo { ProtocolDisplayName = "Blood DNA", RunDateTimeUnspecified = DateTime.Now, Duration = TimeSpan.FromMinutes(35), UserID = Environment.UserName, Status = ProtocolRunStatus.Completed, Version = new Valvabex.Generics.Attributes.SupportedVersion(new Version(1, 0, 0)) };
KitBox kit; KitBox.TryParseBarcode("AS1010LOT0012027-06", out kit);
var positions = new ExtractionPosition[48];
for (int i = 0; i < positions.Length; i++) positions[i] = new ExtractionPosition { PositionNumber = i + 1, IsInUse = i < 3, SampleID = "S-" + (i + 1), ElutionTubeID = "E-" + (i + 1), KitBox = kit.DeepCopy() };
var system = new SystemInfo { AppName = AresConstants.ApplicationName, InstrumentName = "AresCSC48Sim", InstrumentSerialNo = "SIM0001", FirmwareRevision = "1" };
var report = new ExtractionRunReport(run, positions, system, new[] { new ChecklistItem { Name = "Door closed", IsConfirmed = true } }) { IsIVD = true, UserNotes = "Exported through the Result Manager" };

var storage = new StorageHelper("AresCSC48");
storage.StoreObject(report);
var product = storage.RetrieveObjectByName<Product>("AresCSC48Sim");
var results = new ResultHelper();
foreach (var name in new[] { "Tsv", "Pdf", "Excel" })
{
    var exporter = storage.RetrieveObjectByName<ExporterMetadata>(name);
    var data = results.Export(product, exporter.ID, StoredItem.GetTypeID(typeof(ExtractionRunReport)), report.ID, null);
    System.IO.File.WriteAllBytes(System.IO.Path.Combine("/tmp", data.Name), data.Data);
    Console.WriteLine("{0}: {1} ({2} bytes)", name, System.IO.Path.Combine("/tmp", data.Name), data.Data.Length);
}
