/*
 * Renders the same reports as UTF-8 tab-separated text. For the extraction report, an
 * ExportStringBuilder with a tab separator collects the protocol title, the system, run and
 * extraction tables from the base-class builders, the user notes and the quantitation table,
 * adding each only when present. The service report is serialized in a single call instead.
 */
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Results;
using System;
using System.Data;
using System.Text;

namespace Valvabex.Instruments.Ares
{
    public class AresTsvExporter : AresExporter
    {
        #region ======== Exporter (Extraction)========
        /// <summary>
        /// Create extraction Report by Tab Separated Value (TSV)
        /// </summary>
        /// <param name="report"> Report data </param>
        /// <returns></returns>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            // The helper returns tab-separated text, which is encoded here as UTF-8 bytes.
            string csvString = CreateExtractionCsvString(report);
            return new ExportData
            {
                Data = Encoding.UTF8.GetBytes(csvString),
                Name = GenerateReportName(report.SystemInfo?.InstrumentSerialNo, report.RunInfo, Metadata.FileExtension)
            };
        }

        /// <summary>
        /// Create Service Report by Tab Separated Value (TSV)
        /// </summary>
        /// <param name="report"> Report data </param>
        /// <returns></returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            // Serialized whole by Serialization.ToTSV rather than through the table builders used
            // for extraction reports.
            string tsvString = Serialization.ToTSV(report);
            return new ExportData
            {
                Data = Encoding.UTF8.GetBytes(tsvString),
                Name = GenerateReportName(report.SystemInfo?.InstrumentSerialNo, report.RunInfo, Metadata.FileExtension)
            };
        }

        /// <summary>
        /// Create extraction Report by Tab Separated Value (TSV) with String.
        /// </summary>
        /// <param name="report"></param>
        /// <returns> Tsv string</returns>
        private string CreateExtractionCsvString(ExtractionRunReport report)
        {
            var protocolRunInfo = report.RunInfo;
            var systemInfo = report.SystemInfo;
            var systemTable = CreateSystemTable(systemInfo, report);
            var runTable = CreateRunTable(protocolRunInfo);
            var extractionData = CreateExtractionTable(report);


            // Sections are appended in the order below, with the system table before the run
            // table, the reverse of the PDF's left-to-right order.
            ExportStringBuilder result = new ExportStringBuilder("\t");
            result.AddString(protocolRunInfo.ProtocolNameAndVersion);

            // Each builder result is checked for null, so a missing section is skipped.
            if (systemTable != null)
            {
                result.AddDataTable(systemTable);
            }

            if (runTable != null)
            {
                result.AddDataTable(runTable);
            }
            if (extractionData != null)
            {
                result.AddDataTable(extractionData);
            }

            if (!String.IsNullOrEmpty(report.UserNotes))
            {
                result.AddString(report.UserNotes);
            }

            // Quantitations are appended last, after any notes.
            if (report.Quantitations != null)
            {
                AppendQuantitationData(report, result);
            }

            return result.ToString();
        }

        /// <summary>
        /// Adds the quantitation table from the shared base-class builder, the same table the PDF
        /// exporter draws.
        /// </summary>
        private void AppendQuantitationData(ExtractionRunReport report, ExportStringBuilder result)
        {

            var quantitations = BuildQuantitationTable(report);
            result.AddDataTable(quantitations);

        }
        #endregion

    }
}
