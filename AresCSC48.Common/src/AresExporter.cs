/*
 * Turns stored Ares run reports into export files. AresExportProxy loads the exporter metadata and
 * the stored report by ID, builds the concrete AresExporter named in the metadata, and calls the
 * file method that matches the requested type ID. Subclasses build each file. The protected
 * helpers give them report names and two-dimensional DataTables: system, run, extraction,
 * quantitation and checklist tables. The helpers keep no state, so they can be called in any
 * order.
 */
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using System;
using System.Data;
using System.Linq;

namespace Valvabex.Instruments.Ares
{

    /// <summary>
    /// Base for report exporters: subclasses supply the two file formats and can assemble them from
    /// the shared table builders below, while Metadata is attached by Create after construction.
    /// </summary>
    public abstract class AresExporter
    {

        public abstract ExportData CreateExtractionRunReportFile(ExtractionRunReport report);

        public abstract ExportData CreateServiceRunReportFile(ServiceRunReport report);

        public ExporterMetadata Metadata { get; set; }

        /// <summary>
        /// Resolves metadata.TypeName by reflection and needs a public parameterless constructor;
        /// an unresolvable name gives Type.GetType a null result, so Activator throws
        /// ArgumentNullException, and a type not derived from AresExporter fails the cast with
        /// InvalidCastException.
        /// </summary>
        public static AresExporter Create(ExporterMetadata metadata)
        {
            var result = (AresExporter)Activator.CreateInstance(Type.GetType(metadata.TypeName));
            result.Metadata = metadata;

            return result;
        }

        /// <summary>
        /// Joins the serial number, the run start as yyyy-MM-dd_HH-mm-ss, and the protocol display
        /// name with underscores, then appends fileExt as given, so the caller supplies the leading
        /// dot.
        /// </summary>
        protected static string GenerateReportName(string serialNumber, ProtocolRunInfo runInfo, string fileExt)
        {
            var runDateTime = runInfo.RunDateTimeUnspecified.ToString(@"yyyy-MM-dd_HH-mm-ss");
            var protocol = runInfo.ProtocolDisplayName;

            return $@"{serialNumber}_{runDateTime}_{protocol}{fileExt}";
        }

        protected DataTable BuildQuantitationTable(ExtractionRunReport report)
        {
            // Numbers the concentration columns from 1, so two quantitations in "ng/µl" produce
            // headers formatted with (unit, 1) and (unit, 2).
            int unitCount = 1;
            // Shared row index into every quantitation's QuantitationPositions, so each
            // quantitation must list positions in the same order and at least as many as
            // ExtractionPositions, or the indexer fails.
            int rowIdx = 0;

            DataTable quantitationTable = new DataTable();

            quantitationTable.Columns.Add(ResourcesAresCommon.PositionLabelText);
            quantitationTable.Columns.Add(ResourcesAresCommon.ElutionTubeIDLabelText);

            foreach (Quantitation quant in report.Quantitations)
                quantitationTable.Columns.Add(
                    string.Format(
                        ResourcesAresCommon.ConcentrationLabelText, quant.Unit, unitCount++));

            foreach (ExtractionPosition pos in report.ExtractionPositions)
            {
                // Positions that are not in use keep their number but show an empty elution tube
                // ID.
                var posData = new System.Collections.Generic.List<object>()
                {
                    pos.PositionNumber.ToString(),
                    pos.IsInUse ? pos.ElutionTubeID : ""
                };

                // AddRange enumerates the Select at once, so the lambda reads the current rowIdx
                // before it is incremented.
                posData.AddRange(report.Quantitations.Select(quant => quant.QuantitationPositions[rowIdx].Concentration.ToString()));

                quantitationTable.Rows.Add(posData.ToArray());
                rowIdx++;
            }
            // Separator row: only the first cell is given, so DataTable fills the remaining
            // columns with their defaults.
            quantitationTable.Rows.Add(new string[] { "" });

            // Each info row puts its label under the position column, leaves the elution tube
            // column empty, and lines up one value per quantitation under that quantitation's
            // concentration column.
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.StandardLabelText, (q) => q.StandardUsed);
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.KitLabelText, (q) => q.KitUsed);
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.QuantusProtocolLabelText, (q) => q.Protocol);
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.VolumeLabelText, (q) => q.Volume);
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.DateLabelText, (q) => q.DateTime.ToShortDateString());
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.TimeLabelText, (q) => q.DateTime.ToShortTimeString());
            AddInfoRow(quantitationTable, report.Quantitations,
                ResourcesAresCommon.UserLabelText, (q) => q.User);

            return quantitationTable;
        }

        /// <summary>
        /// Builds one row as label, empty cell, then func applied to each quantitation in
        /// enumeration order; the row width must not exceed the table's column count, or Rows.Add
        /// throws.
        /// </summary>
        protected static void AddInfoRow(DataTable elutionTubeData, System.Collections.Generic.IEnumerable<Quantitation> quantitations,
            string lablel, Func<Quantitation, string> func)
        {
            var quantData = new System.Collections.Generic.List<object>()
            { lablel,"" };
            quantData.AddRange(quantitations.Select(func));

            elutionTubeData.Rows.Add(quantData.ToArray());
        }


        /// <summary>
        /// Builds a two-column label/value table. The columns are named " " and "  " because
        /// DataTable column names must be unique. With version parts 2, 1 and 5, appVersion is
        /// "v2.1.5".
        /// </summary>
        protected DataTable CreateSystemTable(SystemInfo systemInfo, ExtractionRunReport report = null)
        {
            var appVersion = $@"v{systemInfo.SoftwareMajorVersion}.{systemInfo.SoftwareMinorVersion}.{systemInfo.SoftwareRevision}";
            var fwVersion = $@"v{systemInfo.FirmwareRevision}";
            var systemTable = new DataTable();

            systemTable.Columns.Add(" ");
            systemTable.Columns.Add("  ");

            systemTable.Rows.Add(new string[] {ResourcesAresCommon.SoftwareLabelText, systemInfo.AppName});
            systemTable.Rows.Add(new string[] {ResourcesAresCommon.SoftwareVersionLabelText, appVersion});
            systemTable.Rows.Add(new string[] {ResourcesAresCommon.InstrumentNameLabeltext, systemInfo.InstrumentName});
            systemTable.Rows.Add(new string[] {ResourcesAresCommon.InstrumentSerialNoLabelText, systemInfo.InstrumentSerialNo});
            systemTable.Rows.Add(new string[] {ResourcesAresCommon.FirmwareVersionLabelText, fwVersion});

            if (report != null)
            {
                // The mode row appears only when an extraction report is passed, so service
                // exports get five rows instead of six.
                systemTable.Rows.Add(new string[] { ResourcesAresCommon.ModeLabelText, report.IsIVD ? "IVD" : "RUO" });
            }

            return systemTable;
        }


        protected DataTable CreateRunTable(ProtocolRunInfo runInfo)
        {
            var runTable = new DataTable();
            // Only Aborted is reported as aborted; every other status is shown with the completed
            // text.
            var status = runInfo.Status == ProtocolRunStatus.Aborted ?
                ResourcesAresCommon.RunInfoAborted : ResourcesAresCommon.RunInfoCompleted;

            runTable.Columns.Add(" ");
            runTable.Columns.Add("  ");

            runTable.Rows.Add(new object[] { ResourcesAresCommon.ProtocolLabelText,
                                             runInfo.ProtocolNameAndVersion });
            // With an abort reason the cell reads the aborted text, " - ", then the reason.
            runTable.Rows.Add(new string[] { ResourcesAresCommon.RunStatusLabelText,
                                             status +
                                             (runInfo.HasAbortReason ? " - " + runInfo.AbortReason : "") });
            runTable.Rows.Add(new object[] { ResourcesAresCommon.OperatorLabelText,
                                             runInfo.UserID });
            runTable.Rows.Add(new string[] { ResourcesAresCommon.RunDateLabelText,
                                             runInfo.RunDateTimeUnspecified.ToShortDateString() });
            runTable.Rows.Add(new string[] { ResourcesAresCommon.StartTimeLabelText,
                                             runInfo.RunDateTimeUnspecified.ToLongTimeString() });
            // The end time is derived as run start plus Duration, not read from the run info.
            runTable.Rows.Add(new string[] { ResourcesAresCommon.EndTimeLabelText,
                                             runInfo.RunDateTimeUnspecified.Add(runInfo.Duration).ToLongTimeString() });
            runTable.Rows.Add(new string[] { ResourcesAresCommon.DurationLabelText,
                                             runInfo.Duration.ToString(@"hh\:mm\:ss")});

            return runTable;
        }

        /// <summary>
        /// One row per extraction position, with the two report-defined custom labels as the last
        /// headers.
        /// </summary>
        protected DataTable CreateExtractionTable(ExtractionRunReport report)
        {
            var extractionTable = new DataTable();

            extractionTable.Columns.Add(ResourcesAresCommon.PositionLabelText);
            extractionTable.Columns.Add(ResourcesAresCommon.CatalogNumberLabelText);
            extractionTable.Columns.Add(ResourcesAresCommon.SampleIDLabelText);
            extractionTable.Columns.Add(ResourcesAresCommon.LotNumberLabelText);
            extractionTable.Columns.Add(ResourcesAresCommon.ExpirationMonthLabelText);
            extractionTable.Columns.Add(ResourcesAresCommon.CartridgeIDLabelText);
            extractionTable.Columns.Add(ResourcesAresCommon.ElutionTubeIDLabelText);
            extractionTable.Columns.Add(report.Custom1Label);
            // The trailing space keeps this column name distinct when both custom labels are
            // equal, since DataTable rejects duplicate column names.
            extractionTable.Columns.Add(report.Custom2Label + " ");

            foreach (var pos in report.ExtractionPositions)
            {
                // Unused positions show only their number; the lot number also needs a kit box,
                // and the expiration cell comes from FormatDate with the same checks.
                extractionTable.Rows.Add(new [] {pos.PositionNumber.ToString(), pos.IsInUse ? report.CatalogNumber : "",
                                                 pos.IsInUse ? pos.SampleID : "", (pos.IsInUse && pos.KitBox != null) ? pos.KitBox.LotNumber : "",
                                                 FormatDate(pos), pos.IsInUse ? pos.CartridgeID : "",
                                                 pos.IsInUse ? pos.ElutionTubeID : "",
                                                 pos.IsInUse ? pos.FirstCustomScannedField : "",
                                                 pos.IsInUse ? pos.SecondCustomScannedField : "" });
            }

            return extractionTable;
        }

        /// <summary>
        /// Builds a single-column table. The header is the formatted catalog line, or Confirmed
        /// when catalogNumber is null. Each checklist line follows as its own row.
        /// </summary>
        protected DataTable CreateCheckListsTable(ChecklistItem[] checklistItems, string catalogNumber)
        {
            var checkListsTable = new DataTable();

            // Without checklist items the column has a blank name, with an optional catalog row
            // followed by a blank row.
            if (checklistItems == null || checklistItems.Length < 1)
            {
                checkListsTable.Columns.Add(" ");
                if (catalogNumber != null)
                {
                    checkListsTable.Rows.Add(new string[] { string.Format(ResourcesAresCommon.RunInfoCatalogNumber, "", catalogNumber) });
                }
                checkListsTable.Rows.Add(new string[] { " " });
            }
            else
            {
                if (catalogNumber != null)
                {
                    checkListsTable.Columns.Add(string.Format(ResourcesAresCommon.RunInfoCatalogNumber, "", catalogNumber));
                    // With a catalog number the Confirmed text becomes the first data row, because
                    // the header already holds the catalog line.
                    checkListsTable.Rows.Add(new string[] { ResourcesAresCommon.Confirmed });
                }
                else
                {
                    checkListsTable.Columns.Add(ResourcesAresCommon.Confirmed);
                }
                foreach (var item in checklistItems)
                {
                    // A multi-line item name becomes one row per CRLF-separated line; empty lines
                    // are dropped, and a lone "\n" does not split.
                    foreach (var name in item.Name.Split(new [] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        checkListsTable.Rows.Add(new[] { name });
                    }
                }
            }

            return checkListsTable;
        }

        /// <summary>
        /// Returns an empty string for unused positions, a missing kit box, or an expiration of
        /// DateTime.MinValue; otherwise the year and month as yyyy-MM.
        /// </summary>
        protected static string FormatDate(ExtractionPosition pos)
        {
            if (!pos.IsInUse || pos.KitBox == null || pos.KitBox.ExpirationDate == DateTime.MinValue)
                return "";

            return pos.KitBox.ExpirationDate.ToString(@"yyyy-MM");
        }
    }
    /// <summary>
    /// Export entry point for the Ares product: it dispatches on the stored type ID to the
    /// exporter's matching file method.
    /// </summary>
    public class AresExportProxy : ExportProxy
    {
        public override ExportData Export(Guid ExporterID, Guid TypeID, Guid ObjectID, ParameterList ExportParameters = null)
        {
            // Storage is opened under the product's class name, so the exporter metadata and the
            // report are both looked up there.
            StorageHelper helper = new StorageHelper(this.Product.ClassName);
            ExportData exportData;

            ExporterMetadata exporterMetadata = helper.RetrieveObject<ExporterMetadata>(ExporterID);
            StoredItem storedItem = helper.RetrieveItem(ObjectID);
            // The exporter is built before the type ID is checked, so a bad type name in the
            // metadata fails even for an unsupported TypeID.
            AresExporter exporter = AresExporter.Create(exporterMetadata);

            // Only extraction and service run reports are supported; any other type ID throws
            // InvalidOperationException.
            if (StoredItem.GetTypeID(typeof(ExtractionRunReport)) == TypeID)
            {
                var extractionRunReport = storedItem.As<ExtractionRunReport>();
                exportData = exporter.CreateExtractionRunReportFile(extractionRunReport);
            }
            else if (StoredItem.GetTypeID(typeof(ServiceRunReport)) == TypeID)
            {
                var serviceRunReport = storedItem.As<ServiceRunReport>();
                exportData = exporter.CreateServiceRunReportFile(serviceRunReport);
            }
            else
            {
                throw new InvalidOperationException(ResourcesAresCommon.AresExportProxyException);
            }
            return exportData;
        }
    }
}
