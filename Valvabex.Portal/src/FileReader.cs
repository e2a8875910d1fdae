/*
 * Moves tables between spreadsheets and DataTables with SpreadsheetGear. Reading takes only the
 * first worksheet's used range as text, while writing stacks any number of tables down the first
 * sheet of a new workbook, with a running row offset marking the next free row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SpreadsheetGear;
using SpreadsheetGear.Data;
using System.Globalization;

namespace Valvabex.Portal
{
    public static class FileReader
    {
        public static DataTable LoadExcelFile(string filePath)
        {
            var workbook = SpreadsheetGear.Factory.GetWorkbook(filePath, CultureInfo.CurrentCulture);
            var worksheet = workbook.Worksheets[0];
            // Both text flags are set, so cells come back as their text rather than as typed
            // values, and only the first table of the returned DataSet is used.
            var data = worksheet.UsedRange.GetDataSet(GetDataFlags.AllText | GetDataFlags.FormattedText);
            return data.Tables[0];
        }
        public static IWorkbook CreateWorkbook(IEnumerable<DataTable> tables)
        {
            IWorkbook workbook = SpreadsheetGear.Factory.GetWorkbook();
            IWorksheet worksheet = workbook.Worksheets[0];
            int rowOff = 0;

            foreach (DataTable table in tables)
            {
                if(!string.IsNullOrWhiteSpace(table.TableName))
                {
                    // A blank or whitespace table name writes no title row, and the offset then
                    // does not advance.
                    worksheet.Range[rowOff++, 0].Value = table.TableName;
                }

                var flags = SetDataFlags.AllText;
                int numberOfRows;
                // Only the presence of the key matters, not its value. Example: a named 3-row
                // table with headers starting at row 0 puts the name on row 0, headers on row 1
                // and data on rows 2 to 4, so the next table begins at row 5 with no blank gap.
                if (table.ExtendedProperties.ContainsKey("ExcludeHeadersOnExport"))
                {
                    numberOfRows = table.Rows.Count;
                    flags |= SetDataFlags.NoColumnHeaders;
                }
                else
                {
                    numberOfRows = table.Rows.Count + 1;
                }
                worksheet.Range[rowOff, 0].CopyFromDataTable(table, flags);

                rowOff += numberOfRows;
            }

            return workbook;
        }
    }
}
