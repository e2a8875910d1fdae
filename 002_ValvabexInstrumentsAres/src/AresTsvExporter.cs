namespace Valvabex.Instruments.Ares
{
    using System.Data;
    using System.Text;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Results;

    /// <summary>
    /// Class AresTsvExporter.
    /// Implements the <see cref="Valvabex.Instruments.Ares.AresExporter" />
    /// </summary>
    /// <seealso cref="Valvabex.Instruments.Ares.AresExporter" />
    public class AresTsvExporter : AresExporter
    {
        /// <summary>
        /// Creates the extraction run report file.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns>ExportData.</returns>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            // The text is encoded as UTF-8 without a byte order mark.
            var textData = this.CreateExtractionCsvString(report);
            return new ExportData()
            {
                Data = Encoding.UTF8.GetBytes(textData),
                Name = GenerateReportName(report.RunInfo, this.Metadata.FileExtension)
            };
        }

        /// <summary>
        /// Creates the service run report file.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns>ExportData.</returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            // Service reports use the generic TSV serializer, not the table layout the PDF uses.
            var textData = Serialization.ToTSV(report);
            return new ExportData()
            {
                Data = Encoding.UTF8.GetBytes(textData),
                Name = GenerateReportName(report.RunInfo, this.Metadata.FileExtension)
            };
        }

        /// <summary>
        /// Creates the extraction CSV string.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns>System.String.</returns>
        private string CreateExtractionCsvString(ExtractionRunReport report)
        {
            ProtocolRunInfo info = report.RunInfo;
            SystemInfo sysInfo = report.SystemInfo;
            var tableData = this.CreateSystemTable(sysInfo, report);
            var tableData2 = this.CreateRunTable(info);
            var tableData4 = this.CreateExtractionTable(report);

            // Cells are tab-separated, giving TSV despite the method's name.
            ExportStringBuilder builder = new ExportStringBuilder("\t");

            // Write the name of the protocol in the first row
            builder.AddString(info.ProtocolNameAndVersion);

            // Null tables are skipped, so a section can be missing with nothing left in its place.
            if (tableData != null)
            {
                builder.AddDataTable(tableData);
            }

            if (tableData2 != null)
            {
                builder.AddDataTable(tableData2);
            }

            if (tableData4 != null)
            {
                builder.AddDataTable(tableData4);
            }

            if (!string.IsNullOrEmpty(report.UserNotes))
            {
                builder.AddString(report.UserNotes);
            }

            // Quantitation data is appended only when the report holds it.
            if (report.Quantitations != null)
            {
                this.AppendQuantitationData(report, builder);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Appends the quantitation data.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="result">The result.</param>
        private void AppendQuantitationData(ExtractionRunReport report, ExportStringBuilder result)
        {
            // The same quantitation table the PDF uses, appended as one more section.
            DataTable table = this.BuildQuantitationTable(report);
            result.AddDataTable(table);
        }
    }
}
