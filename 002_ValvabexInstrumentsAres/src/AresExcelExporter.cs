/*
 * Builds Excel run reports for extraction and service runs by filling a workbook template stored
 * in resources. Base-class helpers produce DataTables. AddTable copies each one into the first
 * sheet at the cell holding its placeholder tag, such as "[RunTable]", and AddValue overwrites a
 * tag cell with a single value. The workbook is then saved to an OpenXML byte array. The file name
 * is built from Metadata.FileExtension, so Metadata must be set before export, as
 * AresExporter.Create does.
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
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using SpreadsheetGear;
using SpreadsheetGear.Data;
using System;
using System.Data;
using System.Linq;

namespace Valvabex.Instruments.Ares
{
    public class AresExcelExporter : AresExporter
    {
        /// <summary>
        /// Extraction path: the workbook bytes and a timestamped name are wrapped in ExportData.
        /// </summary>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            var bytes = CreateExtractionWorkbook(report);

            return new ExportData
            {
                Data = bytes,
                Name = GenerateReportName(report.RunInfo, Metadata.FileExtension)
            };
        }

        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            var bytes = CreateServiceWorkbook(report);

            return new ExportData
            {
                Data = bytes,
                Name = GenerateReportName(report.RunInfo, Metadata.FileExtension)
            };
        }

        /// <summary>
        /// All tables are built before the template is opened. Every tag written through AddValue
        /// must exist on sheet 0, because AddValue uses the search result without a check, while
        /// AddTable skips a tag it cannot find.
        /// </summary>
        private byte[] CreateExtractionWorkbook(ExtractionRunReport report)
        {
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;
            DataTable SystemTable = CreateSystemTable(systemInfo, report);
            DataTable RunTable = CreateRunTable(runInfo);
            DataTable SampleTable = CreateExtractionTable(report);
            DataTable ChecklistTable = CreateCheckListsTable(report.Checklist, report.CatalogNumber);

            byte[] buffer = ExcelResource.OpenXMLTemplateSheet;
            IWorkbookSet workbookSet = Factory.GetWorkbookSet(System.Globalization.CultureInfo.CurrentCulture);

            workbookSet.Experimental = "OleDbOpenXmlWorkaround";
            var wb = workbookSet.Workbooks.OpenFromMemory(buffer);
            AddValue(wb, 0, "[ReportTitle]", runInfo.ProtocolNameAndVersion);
            AddTable(wb, 0, "[RunTable]", RunTable);
            AddTable(wb, 0, "[SystemTable]", SystemTable);
            AddTable(wb, 0, "[ConfirmationsTable]", ChecklistTable);
            AddTable(wb, 0, "[SampleTable]", SampleTable);
            AddValue(wb, 0, "[UserNotes]", report.UserNotes ?? "");
            AddValue(wb, 0, "[ReportType]", ResourcesAresCommon.ExtractionReportHeaderText);

            wb.Worksheets[0].Select();
            // AutoFit runs after the tables are written so that the seventh column (index 6) is
            // sized to the text that was copied into it.
            wb.Worksheets[0].Cells[0, 6].EntireColumn.AutoFit();

            return wb.SaveToMemory(FileFormat.OpenXMLWorkbook);
        }

        /// <summary>
        /// Writes the quantitation grid at the "[ElutionTubeTable]" tag on the second worksheet
        /// (index 1), so the template must have that sheet.
        /// </summary>
        void AppendQuantitationData(ExtractionRunReport report, IWorkbook book)
        {
            DataTable dataTable = BuildQuantitationTable(report);
            AddTable(book, 1, "[ElutionTubeTable]", dataTable);
        }

        /// <summary>
        /// Service and system runs share this path; the SYSTEM flag picks both the template and the
        /// report title. No report is passed to CreateSystemTable, so no mode row is added.
        /// </summary>
        private byte[] CreateServiceWorkbook(ServiceRunReport report)
        {
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;
            DataTable SystemTable = CreateSystemTable(systemInfo, null);
            DataTable RunTable = CreateRunTable(runInfo);
            DataTable ParameterTable = new DataTable();

            // The blank headers differ in their number of spaces because column names in a
            // DataTable must be unique.
            ParameterTable.Columns.Add(" ");
            ParameterTable.Columns.Add("  ");
            foreach (var item in report.ParameterValues)
            {
                // Uses DisplayName when it is set and falls back to Name when it is null or empty.
                var name = String.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName;
                ParameterTable.Rows.Add(name, item.Value);
            }
            DataTable ChecklistTable = CreateCheckListsTable(report.Checklist, null);

            byte[] buffer = report.RunInfo.Attributes.HasFlag(ProtocolAttributes.SYSTEM)
                ? ExcelResource.OpenXMLTemplateSheetSystem
                : ExcelResource.OpenXMLTemplateSheetService;
            IWorkbookSet workbookSet = Factory.GetWorkbookSet(System.Globalization.CultureInfo.CurrentCulture);
            workbookSet.Experimental = "OleDbOpenXmlWorkaround";
            var wb = workbookSet.Workbooks.OpenFromMemory(buffer);
            AddTable(wb, 0, "[ConfirmationsTable]", ChecklistTable);
            AddTable(wb, 0, "[SystemTable]", SystemTable);
            AddTable(wb, 0, "[RunTable]", RunTable);
            AddTable(wb, 0, "[ParameterTable]", ParameterTable);
            AddValue(wb, 0, "[ReportTitle]", runInfo.ProtocolNameAndVersion);
            AddValue(wb, 0, "[ReportType]", 
                report.RunInfo.Attributes.HasFlag(ProtocolAttributes.SYSTEM)
                ? ResourcesAresCommon.SystemReportTitle
                : ResourcesAresCommon.ServiceReportTitle);

            // Coloring must come after the tables are written, because it searches the cell values
            // those tables put there.
            ReplaceColorsServiceReport (wb);

            return wb.SaveToMemory(FileFormat.OpenXMLWorkbook);
        }

        /// <summary>
        /// Completed and pass texts turn green, aborted and fail texts turn red. Only cells whose
        /// whole value equals the text match, so a status cell with an appended abort reason keeps
        /// its color.
        /// </summary>
        private void ReplaceColorsServiceReport (IWorkbook book)
        {
            SetColorOfText(book, ResourcesAresCommon.RunInfoCompleted, Color.FromArgb(0, 128, 0));
            SetColorOfText(book, ResourcesAresCommon.RunInfoAborted, Color.FromArgb(255, 0, 0));
            SetColorOfText(book, ResourcesAresCommon.ParamTemplatePass, Color.FromArgb(0, 128, 0));
            SetColorOfText(book, ResourcesAresCommon.ParamTemplateFail, Color.FromArgb(255, 0, 0));
        }

        /// <summary>
        /// Find with SearchDirection.Next wraps back to the first match after the last one. The
        /// loop therefore stops when the next match is not further on in row-major order, using
        /// row*1000+column as the key. For example, with matches at (2,1) and (5,1) the keys are
        /// 2001 and 5001; after 5001 the wrapped result is 2001, which is 2001 &lt;= 5001, so the
        /// loop ends. The key only keeps order for sheets with fewer than 1000 columns.
        /// </summary>
        static void SetColorOfText (IWorkbook book, string text, Color color)
        {
            for (var area = book.Worksheets[0].Cells.Find(text, null, 
                FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, true);
                area != null; )
            {
                area.Cells.Font.Color = color;
                var nextArea = book.Worksheets[0].Cells.Find(text, area, 
                    FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, true);
                if (nextArea != null)
                {
                    var thisRowCol = area.Row * 1000 + area.Column;
                    var prevRowCol = nextArea.Row * 1000 + nextArea.Column;
                    if (prevRowCol <= thisRowCol)
                    {
                        break;
                    }
                }
                area = nextArea;
            }
        }

        /// <summary>
        /// The table is copied starting at the tag cell, so the tag is overwritten. A tag that is
        /// not found is silently skipped.
        /// </summary>
        static void AddTable(IWorkbook book, int worksheetIdx, string tag, DataTable dataTable)
        {
            var range = book.Worksheets[worksheetIdx].Cells.Find(tag, null, 
                FindLookIn.Values, LookAt.Whole, SearchOrder.ByColumns, SearchDirection.Next, true);
            if (range != null)
            {
                range.Cells.CopyFromDataTable(dataTable, SetDataFlags.None);
            }
        }

        /// <summary>
        /// Writes a single value into the cell where the tag was found.
        /// </summary>
        static void AddValue(IWorkbook book, int worksheetIdx, string tag, object value)
        {
            var range = book.Worksheets[worksheetIdx].Cells.Find(tag, null, 
                FindLookIn.Values, LookAt.Whole, SearchOrder.ByColumns, SearchDirection.Next, true);
            range.Cells.Value = value;
        }
    }
}
