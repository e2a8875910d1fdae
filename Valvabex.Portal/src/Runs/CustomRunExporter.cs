/*
 * Renders a DataTable as delimited text laid out by a RunExportTemplate. The output has three
 * parts: the template's header rows, then a line of the table's column names, then one line per
 * data row. Each cell is formatted by the matching template column's line settings, and rows cycle
 * through LinesPerEntry lines.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Valvabex.Portal.Template;

namespace Valvabex.Portal.Runs
{
    public class CustomRunExporter
    {
        private readonly RunExportTemplate _template;
        private readonly string _delimiter;

        public CustomRunExporter(RunExportTemplate template)
        {
            Validations.NotNull(template, "Missing run export template");
            _template = template;
            // The delimiter is cached here but only checked for blankness in ProcessSampleTable,
            // after the header rows are already rendered.
            _delimiter = template.FileFormat.Delimiter;
        }

        public string CreateDelimitedText(DataTable sampleDatable)
        {
            Validations.NotNull(sampleDatable, "Missing sample table");
            string commentHeaderTable = ProcessHeaderTable();
            string dataSampleTable = ProcessSampleTable(sampleDatable);

            StringBuilder builder = new StringBuilder();
            builder.Append(commentHeaderTable);
            builder.Append(dataSampleTable);
            return builder.ToString();
        }

        /// <summary>
        /// Joins each header row's column values with the delimiter and ends each row with a
        /// newline.
        /// </summary>
        private string ProcessHeaderTable()
        {
            StringBuilder commentBuilder = new StringBuilder();
            foreach (var headerRow in _template.HeaderRows)
            {
                foreach (var column in headerRow.HeaderColumns)
                {
                    commentBuilder.Append(column.Value);
                    commentBuilder.Append(_delimiter);
                }

                // Remove trailing delimiter and replace with new line
                commentBuilder.Replace(_delimiter, Environment.NewLine, commentBuilder.Length - 1, 1);
            }

            return commentBuilder.ToString();
        }

        private string ProcessSampleTable(DataTable dataTable)
        {
            if (string.IsNullOrWhiteSpace(_delimiter))
            {
                throw new TemplateException("Missing delimiter");
            }

            StringBuilder builder = new StringBuilder();

            // With no columns the method returns null, and appending null adds nothing, so the
            // output holds only the header rows.
            if(dataTable.Columns.Count == 0)
            {
                return null;
            }

            for (int columnIndex = 0; columnIndex < dataTable.Columns.Count; columnIndex++)
            {
                DataColumn column = dataTable.Columns[columnIndex];
                builder.Append(column.ToString());
                builder.Append(_delimiter);
            }
            builder.Replace(_delimiter, Environment.NewLine, builder.Length - 1, 1);

            int tableRowIndex = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                int templateItemIndex = tableRowIndex % _template.LinesPerEntry;

                for (int j = 0; j < row.ItemArray.Length; j++)
                {

                    // DBNull.Value converts to an empty string.
                    var rowData = row.ItemArray[j].ToString();
                    // Template columns are matched by position, so the template needs at least as
                    // many Columns as the table, each with LinesPerEntry lines.
                    var line = _template.Columns[j].Lines[templateItemIndex];
                    string formatItem = FormatField(line.EncloseInQuotes, rowData, line.AutoFormat);
                    builder.Append(formatItem);
                    builder.Append(_delimiter);
                }

                builder.Replace(_delimiter, Environment.NewLine, builder.Length - 1, 1);
                tableRowIndex++;
            }

            return builder.ToString();
        }

        /// <summary>
        /// With autoFormat, data containing the delimiter or a quote is quoted, and inner quotes
        /// are doubled, so a"b becomes "a""b". Without it, only encloseInQuotes decides, and the
        /// data is left untouched.
        /// </summary>
        private string FormatField(bool encloseInQuotes, string data, bool autoFormat)
        {
            if (autoFormat)
            {
                if (data.Contains(_delimiter))
                {
                    encloseInQuotes = true;
                }

                if (data.Contains("\""))
                {
                    encloseInQuotes = true;
                    data = data.Replace("\"", "\"\"");
                }
            }

            if (!encloseInQuotes)
            {
                return data;
            }

            return string.Format("\"{0}\"", data);
        }
    }
}
