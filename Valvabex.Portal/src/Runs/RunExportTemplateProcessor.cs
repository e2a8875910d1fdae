/*
 * Turns run data into export tables driven by a template. ProcessSourceData stores the template,
 * builds the filename and compiles transforms. It then builds the header table, optionally pads
 * the source with blank sample rows, expands each source row into LinesPerEntry rows, and drops
 * rows the filters reject. The results land in Filename, HeaderTable and SampleTable, which
 * callers read afterwards. The private steps share Template and Transformer as instance state.
 */
namespace Valvabex.Portal.Runs
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Xml.Serialization;
    using Valvabex.Portal.Template;

    public class RunExportTemplateProcessor
    {
        public DataTable SampleTable { get; private set; }

        public DataTable HeaderTable { get; private set; }

        public void ProcessSourceData(DataTable sourceTable, RunExportTemplate template)
        {
            Validations.NotNull(sourceTable, nameof(sourceTable));
            Validations.NotNull(template, nameof(template));

            // Must be set first, because every private step below reads Template.
            Template = template;

            BuildDefaultFileName(sourceTable);

            // Compiled once here, before Transform calls Execute for each cell.
            Transformer = new Transformer(template.Transforms);
            Transformer.Compile();

            // Null when the template defines no header rows.
            HeaderTable = CreateHeaderTable();

            if (Template.HasFixedRowLayout())
            {
                // Padding happens before Transform so that blank positions also produce output
                // rows.
                sourceTable = CreateTableWithEmptySampleRows(sourceTable);
            }

            var transformedTable = Transform(sourceTable);

            SampleTable = Filter(transformedTable);
        }

        /// <summary>
        /// Ensures one row for each sample index 1..FixedSourceRowCount, adding rows to the passed
        /// table itself for any gaps, and returns a copy sorted by that index. For example, a count
        /// of 4 with indexes 1 and 3 present adds rows for 2 and 4. Rows with indexes outside 1..N
        /// are kept.
        /// </summary>
        private DataTable CreateTableWithEmptySampleRows(DataTable sourceTable)
        {
            if (!sourceTable.Columns.Contains(Template.FixedSourceRowSampleIndexColumn))
            {
                throw new TemplateException($"Fixed Source Row Column '{Template.FixedSourceRowSampleIndexColumn}' not found");
            }

            for (var index = 1; index <= Template.FixedSourceRowCount; index++)
            {
                var currentRow = sourceTable.Select($"{Template.FixedSourceRowSampleIndexColumn} = {index}");

                if (currentRow.Length > 1)
                {
                    throw new TemplateException("Fixed row adjustment requires unique output sample indexes");
                }

                if (currentRow.Length == 0)
                {
                    // Sets RunID, SampleRecordID and SampleID, so the source table must contain
                    // those columns; its other columns stay at their defaults.
                    var newRow = sourceTable.NewRow();
                    newRow["RunID"] = Guid.Empty;
                    newRow["SampleRecordID"] = Guid.Empty;
                    newRow["SampleID"] = string.Empty;
                    newRow[Template.FixedSourceRowSampleIndexColumn] = index;
                    sourceTable.Rows.Add(newRow);
                }
            }

            // Sorting the default view and copying it puts the padded rows in index order.
            sourceTable.DefaultView.Sort = Template.FixedSourceRowSampleIndexColumn;

            return sourceTable.DefaultView.ToTable();
        }

        public string Filename { get; set; }

        /// <summary>
        /// Joins each field's text and the first row's value of its source column, in field order.
        /// An empty table adds nothing for a column field. For example, Text 'Run_' plus a source
        /// column whose first value is 'A7' gives Run_A7.
        /// </summary>
        private void BuildDefaultFileName(DataTable sourceTable)
        {
            var defaultFileName = new System.Text.StringBuilder();
            foreach (var field in Template.FilenameFields)
            {
                if (!string.IsNullOrWhiteSpace(field.Text))
                {
                    defaultFileName.Append(field.Text);
                }

                if (!string.IsNullOrWhiteSpace(field.SourceColumn))
                {
                    if (!sourceTable.Columns.Contains(field.SourceColumn))
                    {
                        throw new TemplateException($"Invalid filename source column field: {field.SourceColumn}");
                    }

                    var results = sourceTable.Rows.Cast<DataRow>().Select(r => r[field.SourceColumn].ToString());

                    defaultFileName.Append(results.FirstOrDefault() ?? "");
                }
            }

            Filename = defaultFileName.ToString();
        }

        private DataTable Filter(DataTable transformedTable)
        {
            var filters = Template.Filters;

            // This query is lazy, so FilterCheck objects are rebuilt for each row tested.
            var filterChecks = filters.Select(f => new FilterCheck(f));

            // A row is kept only if every check includes it, so with an empty filter list all rows
            // pass.
            var filteredRows = transformedTable.Rows.Cast<DataRow>().Where(r => filterChecks.All(f => f.Include(r))).ToList();

            // CopyToDataTable throws on an empty sequence, so when no rows survive the result is
            // an empty clone with the same columns.
            return filteredRows.Any() ? filteredRows.CopyToDataTable() : transformedTable.Clone();
        }

        protected Transformer Transformer { get; set; }

        public static RunExportTemplate LoadTemplate(string filePath)
        {
            var serializer = new XmlSerializer(typeof(RunExportTemplate));

            using (var reader = new System.IO.StreamReader(filePath))
            {
                return (RunExportTemplate)serializer.Deserialize(reader);
            }
        }

        public static void WriteTemplate(RunExportTemplate template, string filePath)
        {
            var serializer = new XmlSerializer(typeof(RunExportTemplate));

            using (var writer = new System.IO.StreamWriter(filePath))
            {
                serializer.Serialize(writer, template);
            }
        }

        public RunExportTemplate Template { get; set; }

        /// <summary>
        /// Builds a string-column table named by each Column's Header. Each source row yields
        /// LinesPerEntry rows, so two source rows with LinesPerEntry 3 give six rows.
        /// </summary>
        private DataTable Transform(DataTable sourceTable)
        {
            var transformedTable = new DataTable();
            foreach (var column in Template.Columns)
            {
                transformedTable.Columns.Add(column.Header);
            }

            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                for (var lineIndex = 0; lineIndex < Template.LinesPerEntry; lineIndex++)
                {
                    var newTransformedRow = new System.Collections.Generic.List<object>();
                    foreach (var column in Template.Columns)
                    {
                        // Indexing throws if a column has fewer Lines than LinesPerEntry.
                        var line = column.Lines[lineIndex];
                        string data;
                        // A source column takes priority over literal Text when both are set.
                        if (line.SourceColumn != null)
                        {
                            if (!sourceTable.Columns.Contains(line.SourceColumn))
                            {
                                throw new TemplateException($"Cannot find source column: {line.SourceColumn}");
                            }

                            int index = sourceTable.Columns[line.SourceColumn].Ordinal;
                            data = sourceRow.GetString(index);
                        }
                        else
                        {
                            data = line.Text;
                        }

                        // Transforms run on literal text as well as on source values.
                        if (line.TransformID != null)
                        {
                            data = Transformer.Execute(line.TransformID, data);
                        }

                        newTransformedRow.Add(data);
                    }

                    transformedTable.Rows.Add(newTransformedRow.ToArray());
                }
            }

            return transformedTable;
        }

        /// <summary>
        /// Header rows become a table with as many generic columns as the widest row; shorter rows
        /// leave their trailing cells at the default.
        /// </summary>
        private DataTable CreateHeaderTable()
        {
            if (Template.HeaderRows == null || !Template.HeaderRows.Any())
            {
                return null;
            }

            var headerTable = new DataTable();
            // Stores an ExcludeHeadersOnExport flag in ExtendedProperties for the code that
            // exports this table.
            headerTable.ExtendedProperties.Add("ExcludeHeadersOnExport", true);

            var maxColumns = Template.HeaderRows.Max(r => r.HeaderColumns.Count);
            for (var columnIndex = 0; columnIndex < maxColumns; columnIndex++)
            {
                headerTable.Columns.Add($"Column_{columnIndex + 1}");
            }

            foreach (var headerRow in Template.HeaderRows)
            {
                var data = headerRow.HeaderColumns.Select(c => c.Value).Cast<object>().ToArray();
                headerTable.Rows.Add(data);
            }

            return headerTable;
        }
    }
}
