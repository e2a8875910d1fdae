/*
 * Turns extraction and service run reports into xlsx bytes plus a file name. Each public method
 * builds a workbook and wraps its bytes in ExportData, naming it through GenerateReportName. The
 * workbook builders collect DataTables from the base class, open an embedded template, and replace
 * its bracketed tag cells with tables or single values through AddTable and AddValue, then save as
 * Open XML. Extraction reports may also fill the second worksheet with quantitation data. Service
 * reports pick their template and title from the system-protocol flag.
 */
namespace Valvabex.Instruments.Ares
{
    using ClientCore;
    using Generics;
    using Generics.Business;
    using Instruments.Ares.Export;
    using Instruments.Ares.Properties;
    using Protocols;
    using Results;
    using SpreadsheetGear;
    using System;
    using System.Data;
    using System.Globalization;

    /// <summary>
    /// An export provider for Excel formatted data.
    /// </summary>
    public class AresExcelExporter : AresExporter
    {
        /// <summary>
        /// Creates a Excel file for the extranction run report.
        /// </summary>
        /// <param name="report">Run report</param>
        /// <returns>Exported data</returns>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            byte[] bytes = CreateExtractionWorkbook(report);

            ExportData exportData = new ExportData
            {
                Data = bytes,
                Name = GenerateReportName(report.SystemInfo?.InstrumentSerialNo, report.RunInfo, Metadata.FileExtension)
            };

            return exportData;
        }

        /// <summary>
        /// Creates a Excel file for the service run report.
        /// </summary>
        /// <param name="report">Run report</param>
        /// <returns>Exported data</returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            byte[] bytes = CreateServiceWorkbook(report);
            
            ExportData exportData = new ExportData
            {
                Data = bytes,
                Name = GenerateReportName(report.SystemInfo?.InstrumentSerialNo, report.RunInfo, Metadata.FileExtension)
            };
              
            return exportData;
        }

        /// <summary>
        /// Creates extraction report xlsx workbook.
        /// </summary>
        /// <param name="report">Report</param>
        /// <returns>Bytes</returns>
        private byte[] CreateExtractionWorkbook(ExtractionRunReport report)
        {
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;

            DataTable systemTable = CreateSystemTable(systemInfo, report);
            DataTable runTable = CreateRunTable(runInfo);
            DataTable sampleTable = CreateExtractionTable(report);
            // The catalog number goes to the checklist table here, while the service path passes
            // null.
            DataTable confirmationsTable = CreateCheckListsTable(report.Checklist, report.CatalogNumber);

            // Each call starts from the stored template bytes, so tags are still present in the
            // workbook opened below.
            byte[] content = ExcelResource.OpenXMLTemplateSheet;

            IWorkbookSet workbookSet = Factory.GetWorkbookSet(CultureInfo.CurrentCulture);
            workbookSet.Experimental = "OleDbOpenXmlWorkaround";
            IWorkbook book = workbookSet.Workbooks.OpenFromMemory(content);
                        
            AddTable(book, 0, "[SystemTable]", systemTable);
            AddTable(book, 0, "[RunTable]", runTable);
            AddTable(book, 0, "[SampleTable]", sampleTable);
            AddTable(book, 0, "[ConfirmationsTable]", confirmationsTable);
            AddValue(book, 0, "[ProtocolName]", runInfo.ProtocolNameAndVersion);
            // A missing note becomes empty text, so the tag cell is overwritten and never left
            // showing "[UserNotes]".
            AddValue(book, 0, "[UserNotes]", report.UserNotes ?? "");
            AddValue(book, 0, "[ReportType]", ResourcesAresCommon.ExtractionReportHeaderText);

            // Without quantitations the second worksheet is not touched and keeps its template
            // content.
            if (report.Quantitations != null)
            {
                AppendQuantitationData(report, book);
            }

            // Selecting the first sheet makes the saved file open on the summary sheet, even when
            // sheet 1 was written.
            book.Worksheets[0].Select();
            return book.SaveToMemory(FileFormat.OpenXMLWorkbook);
        }

        /// <summary>
        /// Append the report data to the excel report
        /// </summary>
        /// <param name="report">The extraction run report</param>
        /// <param name="book">The workbook</param>
        private void AppendQuantitationData(ExtractionRunReport report, IWorkbook book)
        {
            DataTable elutionTubeTable = BuildQuantitationTable(report);

            // Worksheet index 1 means the template must have a second sheet holding this tag.
            AddTable(book, 1, "[ElutionTubeTable]", elutionTubeTable);           
        }

        /// <summary>
        /// Creates service report xlsx workbook.
        /// </summary>
        /// <param name="report">Report</param>
        /// <returns>Bytes</returns>
        private byte[] CreateServiceWorkbook(ServiceRunReport report)
        {
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;

            // Passing null for the report gives the system table without extraction-specific
            // details.
            DataTable systemTable = CreateSystemTable(systemInfo, null);
            DataTable runTable = CreateRunTable(runInfo);

            // Column names " " and "  " differ only in space count; DataTable needs unique names,
            // and the headers still look blank.
            DataTable parameterTable = new DataTable();
            parameterTable.Columns.Add(" ");
            parameterTable.Columns.Add("  ");

            foreach (Generics.IParameter p in report.ParameterValues)
            {
                // Falls back to the internal name when DisplayName is null or empty.
                var pname = String.IsNullOrEmpty(p.DisplayName) ? p.Name : p.DisplayName;
                parameterTable.Rows.Add(new object[] { pname, p.Value });
            }

            DataTable confirmationsTable = CreateCheckListsTable(report.Checklist, null);
                        
            // The same SystemProtocol flag also chooses the title below, so template and title
            // always agree.
            byte[] content = report.RunInfo.Attributes.HasFlag(ProtocolAttributes.SystemProtocol) ? ExcelResource.OpenXMLTemplateSheetSystem: ExcelResource.OpenXMLTemplateSheetService;

            IWorkbookSet workbookSet = Factory.GetWorkbookSet(CultureInfo.CurrentCulture);
            workbookSet.Experimental = "OleDbOpenXmlWorkaround";
            IWorkbook book = workbookSet.Workbooks.OpenFromMemory(content);

           
            AddTable(book, 0, "[ConfirmationsTable]", confirmationsTable);
            AddTable(book, 0, "[SystemTable]", systemTable);
            AddTable(book, 0, "[RunTable]", runTable);
            AddTable(book, 0, "[ParameterTable]", parameterTable);
            AddValue(book, 0, "[ProtocolName]", runInfo.ProtocolNameAndVersion);
            AddValue(book, 0, "[ReportType]", report.RunInfo.Attributes.HasFlag(ProtocolAttributes.SystemProtocol) ? ResourcesAresCommon.SystemReportTitle : ResourcesAresCommon.ServiceReportTitle);
           
            return book.SaveToMemory(FileFormat.OpenXMLWorkbook);
        }

        /// <summary>
        /// Copies a data table to the cell holding the tag.
        /// </summary>
        /// <param name="book">workbook</param>
        /// <param name="worksheetIdx">index of worksheet</param>
        /// <param name="tag">tag</param>
        /// <param name="dataTable">data</param>
        static void AddTable(IWorkbook book, int worksheetIdx, string tag, DataTable dataTable)
        {
            // Finds the cell whose whole value matches the tag, case-sensitively and row by row,
            // and copies the table from there down and right. With SetDataFlags.None the column
            // names are written as a header row. The tag must exist on that sheet, because a
            // failed Find yields null and the chained call throws.
            book.Worksheets[worksheetIdx].Cells.Find(tag, null, 
                FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, true).Cells.CopyFromDataTable(dataTable, SpreadsheetGear.Data.SetDataFlags.None);
        }
        /// <summary>
        /// Writes a value to the cell holding the tag.
        /// </summary>
        /// <param name="book">workbook</param>
        /// <param name="worksheetIdx">index of worksheet</param>
        /// <param name="tag">tag</param>
        /// <param name="value">value</param>
        static void AddValue(IWorkbook book, int worksheetIdx, string tag, object value)
        {
            // Replaces the tag cell's content with the value; the same whole-match lookup rules
            // and tag requirement as AddTable apply.
            book.Worksheets[worksheetIdx].Cells.Find(tag, null,
                FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, true).Cells.Value = value;
        }
    }
}
