/*
 * Abstract base for run report exporters. Create builds a concrete exporter by reflection from
 * metadata. The protected helpers turn report data into DataTables that subclasses place in their
 * output: label/value tables for the system and run, a checklist column, a per-position extraction
 * table and a quantitation grid. GenerateReportName gives every format the same timestamped file
 * name.
 */
using Valvabex.Cartridge;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exports;
using Valvabex.Instruments.Ares.Entities;
using Valvabex.Instruments.Ares.Export;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Contracts;
using Valvabex.Properties;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Valvabex.Instruments.Ares
{
    public abstract class AresExporter
    {
        public abstract ExportData CreateExtractionRunReportFile(ExtractionRunReport report);
        public abstract ExportData CreateServiceRunReportFile(ServiceRunReport report);

        public ExporterMetadata Metadata { get; set; }

        /// <summary>
        /// Type.GetType must resolve metadata.TypeName, so the name must be assembly-qualified
        /// unless the type lives in this assembly. The type needs a public parameterless
        /// constructor and must derive from AresExporter, or the cast throws.
        /// </summary>
        public static AresExporter Create(ExporterMetadata metadata)
        {
            AresExporter exporter = (AresExporter)Activator.CreateInstance(Type.GetType(metadata.TypeName));
            exporter.Metadata = metadata;
            return exporter;
        }

        /// <summary>
        /// The name is the run start as yyyy-MM-dd_HH-mm-ss, an underscore, the protocol display
        /// name and the extension. For a protocol "Prep" and ".xlsx" this gives
        /// "&lt;timestamp&gt;_Prep.xlsx". Characters in the display name are not filtered.
        /// </summary>
        protected static string GenerateReportName(ProtocolRunInfo runInfo, string fileExt)
        {
            string runDateTimeStr = runInfo.RunDateTimeUnspecified.ToString("yyyy-MM-dd_HH-mm-ss");
            string protocoleName = runInfo.ProtocolDisplayName;

            return $"{runDateTimeStr}_{protocoleName}{fileExt}";
        }

        /// <summary>
        /// Builds columns for position, elution tube and one concentration column per quantitation.
        /// Then comes one row per extraction position, a spacer row, and seven info rows. With two
        /// quantitations the table has four columns, and each info row reads label, blank, value of
        /// the first, value of the second.
        /// </summary>
        protected DataTable BuildQuantitationTable(ExtractionRunReport report)
        {
            int colIdx = 1;
            int rowIdx = 0;
            DataTable elutionTubeData = new DataTable();
            elutionTubeData.Columns.Add(ResourcesAresCommon.ExtractionPositionNumber);
            elutionTubeData.Columns.Add(ResourcesAresCommon.ElutionTubeID);
            foreach (Quantitation quant in report.Quantitations)
            {
                // The resource format receives the unit as {0} and a 1-based column counter as
                // {1}.
                elutionTubeData.Columns.Add(String.Format(ResourcesAresCommon.Concentration, quant.Unit, colIdx++));
            }

            foreach (var pos in report.ExtractionPositions)
            {
                var row = new List<object>
                {
                    pos.PositionNumber.ToString(),
                    pos.IsInUse ? pos.ElutionTubeID : ""
                };

                // rowIdx follows the extraction positions, so each quantitation's
                // QuantitationPositions must have at least as many entries as there are positions,
                // in the same order. Otherwise indexing throws.
                row.AddRange(report.Quantitations.Select(quant => quant.QuantitationPositions[rowIdx].Concentration.ToString()));

                elutionTubeData.Rows.Add(row.ToArray());

                rowIdx++;
            }
            // Fills only the first cell and leaves a visual gap between the data rows and the info
            // rows.
            elutionTubeData.Rows.Add("");

            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.Standard, q => q.StandardUsed);
            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.Kit, q => q.KitUsed);
            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.QuantusProtocol,q => q.Protocol);
            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.Volume, q => q.Volume);
            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.Date,q => q.DateTime.ToShortDateString());
            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.Time,q => q.DateTime.ToShortTimeString());
            AddInfoRow(elutionTubeData, report.Quantitations, ResourcesAresCommon.User, q => q.User);
            
            return elutionTubeData;
        }

        /// <summary>
        /// Puts the label under the position column and a blank under the tube column, so each
        /// quantitation's value lines up with its concentration column.
        /// </summary>
        protected static void AddInfoRow(DataTable elutionTubeData, IEnumerable<Quantitation> quantitations, 
            string lablel, Func<Quantitation, string> func)
        {
            var row = new List<object>{ lablel, "" };
            row.AddRange(quantitations.Select(func));
            elutionTubeData.Rows.Add(row.ToArray());
        }

        /// <summary>
        /// Builds a two-column label/value table. The RUO/IVD mode row is added only when an
        /// extraction report is passed; the service path passes null.
        /// </summary>
        protected DataTable CreateSystemTable(SystemInfo systemInfo, ExtractionRunReport report)
        {
            // For example, major 3, minor 1 and revision 7 give "v3.1.7".
            string softwareVersion = string.Format("v{0}.{1}.{2}",
                systemInfo.SoftwareMajorVersion, systemInfo.SoftwareMinorVersion, systemInfo.SoftwareRevision);

            string firmwareVersion = string.Format("v{0}", systemInfo.FirmwareRevision);

            DataTable systemTable = new DataTable();
            systemTable.Columns.Add(" ");
            systemTable.Columns.Add("  ");
            systemTable.Rows.Add(ResourcesAresCommon.Software, systemInfo.AppName);
            systemTable.Rows.Add(ResourcesAresCommon.SoftwareVersion, softwareVersion);
            systemTable.Rows.Add(ResourcesAresCommon.InstrumentName, systemInfo.InstrumentName);
            systemTable.Rows.Add(ResourcesAresCommon.InstrumentSerialNo, systemInfo.InstrumentSerialNo);
            systemTable.Rows.Add(ResourcesAresCommon.FirmwareVersion, firmwareVersion);

            if (report != null)
            {
                systemTable.Rows.Add(ResourcesAresCommon.ModeLabelText, report.IsRUO ? "RUO" : "IVD");
            }

            return systemTable;
        }

        protected DataTable CreateRunTable(ProtocolRunInfo runInfo)
        {
            var resultData = new DataTable();
            // Only Aborted shows the aborted text; every other status is shown as completed.
            var status = (runInfo.Status == ProtocolRunStatus.Aborted) ?
                ResourcesAresCommon.RunInfoAborted : ResourcesAresCommon.RunInfoCompleted;
            resultData.Columns.Add(" ");
            resultData.Columns.Add("  ");
            resultData.Rows.Add(ResourcesAresCommon.Protocol, runInfo.ProtocolNameAndVersion);
            resultData.Rows.Add(ResourcesAresCommon.RunInfoRunStatus, 
                status + (runInfo.HasAbortReason ? " - " + runInfo.AbortReason : ""));
            resultData.Rows.Add(ResourcesAresCommon.RunInfoStartedAt, runInfo.RunDateTimeUnspecified.ToString());
            // The hh specifier shows only the hours component (0-23), so whole days of the
            // duration are not shown.
            resultData.Rows.Add(ResourcesAresCommon.RunInfoDuration, runInfo.Duration.ToString("hh\\:mm\\:ss"));
            resultData.Rows.Add(ResourcesAresCommon.RunInfoOperator, runInfo.UserID);

            return resultData;
        }

        /// <summary>
        /// With no items, the table has one blank-named column, an optional catalog row and a " "
        /// row. Otherwise the header is the catalog line, with "Confirmed" as the first row, or it
        /// is "Confirmed" itself when there is no catalog number.
        /// </summary>
        protected DataTable CreateCheckListsTable(ChecklistItem[] checklistItems, string catalogNumber)
        {
            DataTable checklistTable = new DataTable();

            if (checklistItems == null || checklistItems.Length < 1)
            {
                checklistTable.Columns.Add(" ");
                if (catalogNumber != null)
                {
                    checklistTable.Rows.Add(ResourcesAresCommon.RunInfoCatalogNumber + catalogNumber);
                }
                checklistTable.Rows.Add(" ");
            }
            else
            {
                if (catalogNumber != null)
                {
                    checklistTable.Columns.Add(ResourcesAresCommon.RunInfoCatalogNumber + catalogNumber);
                    checklistTable.Rows.Add(ResourcesAresCommon.Confirmed);
                }
                else
                {
                    checklistTable.Columns.Add(ResourcesAresCommon.Confirmed);
                }

                string[] splitter = { "\r\n" };
                foreach (ChecklistItem item in checklistItems)
                {
                    // A multi-line item name becomes one row per non-empty line; "A\r\nB" gives
                    // two rows.
                    var values = item.Name.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var value in values)
                    {
                        checklistTable.Rows.Add(value);
                    }
                }
            }
            return checklistTable;
        }

        /// <summary>
        /// One row per extraction position. Positions not in use show only their number, and lot
        /// and expiry also need a KitBox. The two custom labels become column headers, so they must
        /// differ from each other and from the other headers, or Columns.Add throws.
        /// </summary>
        protected DataTable CreateExtractionTable(ExtractionRunReport report)
        {
            DataTable table = new DataTable();

            table.Columns.Add(ResourcesAresCommon.ExtractionPositionNumber);
            table.Columns.Add(ResourcesAresCommon.SampleID);
            table.Columns.Add(ResourcesAresCommon.LotNumber);
            table.Columns.Add(ResourcesAresCommon.ExpirationMonth);
            table.Columns.Add(ResourcesAresCommon.CartridgeIDLabelText);
            table.Columns.Add(ResourcesAresCommon.ElutionTubeID);
            table.Columns.Add(report.Custom1Label);
            table.Columns.Add(report.Custom2Label);

            foreach (ExtractionPosition extractionPosition in report.ExtractionPositions)
            {
                table.Rows.Add(new object[]
                {
                extractionPosition.PositionNumber.ToString(),
                extractionPosition.IsInUse ? extractionPosition.SampleID : "",
                extractionPosition.IsInUse && extractionPosition.KitBox != null ?
                    extractionPosition.KitBox.LotNumber : "",
                FormatDate(extractionPosition),
                extractionPosition.IsInUse ? extractionPosition.CartridgeID : "",
                extractionPosition.IsInUse ? extractionPosition.ElutionTubeID : "",
                extractionPosition.IsInUse ? extractionPosition.FirstCustomScannedField : "",
                extractionPosition.IsInUse ? extractionPosition.SecondCustomScannedField : ""
                });
            }

            return table;
        }

        /// <summary>
        /// DateTime.MinValue counts as no expiration date and gives an empty cell; otherwise the
        /// date is formatted as year and month, "yyyy-MM".
        /// </summary>
        protected static string FormatDate(ExtractionPosition pos)
        {
            if (pos.IsInUse && pos.KitBox != null)
            {
                if (pos.KitBox.ExpirationDate == DateTime.MinValue)
                {
                    return string.Empty;
                }
                else
                {
                    return pos.KitBox.ExpirationDate.ToString("yyyy-MM");
                }
            }
            return string.Empty;
        }
    }
}
