using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Results;
using System;
using System.Data;
using System.Text;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Writes the same sections as the PDF as tab-separated UTF-8 text.
    /// </summary>
    public class AresTsvExporter : AresExporter
    {
        /// <summary>
        /// Call to create a document for an extraction run when exported as a csv
        /// </summary>
        /// <param name="report">Data required to build an extraction report</param>
        /// <returns>Extraction report as file bytes</returns>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            //Generate the CSV String
            string csvText = CreateExtractionCsvString(report);

            //Create the bytes from the string and return it
            byte[] data = Encoding.UTF8.GetBytes(csvText);
            // UTF8.GetBytes writes no byte-order mark.
            return new ExportData() { Data = data, Name = GenerateReportName(report.RunInfo, Metadata.FileExtension) };
        }

        /// <summary>
        /// Call to create a document for an service run when exported as a csv
        /// </summary>
        /// <param name="report">Data required to build a service report</param>
        /// <returns>Service report as file bytes</returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            //Generate the CSV String
            string csvText = Serialization.ToTSV(report);

            //Create the bytes from the string and return it
            byte[] data = Encoding.UTF8.GetBytes(csvText);
            return new ExportData() { Data = data, Name = GenerateReportName(report.RunInfo, Metadata.FileExtension) };
        }

        /// <summary>
        /// Private helper to generate an extraction CSV text
        /// </summary>
        /// <param name="report">Data required to build an extraction report</param>
        /// <returns>Extraction report as a CSV string</returns>
        private string CreateExtractionCsvString(ExtractionRunReport report)
        {
            //Extraction information
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;

            var systemData = CreateSystemTable(systemInfo);
            var runData = CreateRunTable(runInfo);
            var extractionData = CreateExtractionTable(report);

            // Sections are written in order: protocol name, system, run, extractions, notes,
            // quantitations. A reader that parses the file depends on this order.
            ExportStringBuilder result = new ExportStringBuilder("\t");

            //Add run info
            result.AddString(runInfo.ProtocolNameAndVersion);

            // Sections whose table builder returns null are left out, not written as empty blocks.
            if (systemData != null)
            {
                result.AddDataTable(systemData);
            }
            if (runData != null)
            {
                result.AddDataTable(runData);
            }
            if (extractionData != null)
            {
                result.AddDataTable(extractionData);
            }
            if (!String.IsNullOrEmpty(report.UserNotes))
            {
                result.AddString(report.UserNotes);
            }
            //Add the quantitations data in case we have any
            if (report.Quantitations != null)
            {
                AppendQuantitationData(report, result);
            }

            return result.ToString();
        }

        private void AppendQuantitationData(ExtractionRunReport report, ExportStringBuilder result)
        {
            DataTable quantitationTable = BuildQuantitationTable(report);
            result.AddDataTable(quantitationTable);
        }


    }
}
