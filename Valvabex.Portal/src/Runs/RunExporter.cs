/*
 * Builds two DataTables from a run export template: a header table copied from the template's
 * header rows, and a sample table that expands each source row into several output rows. Each
 * sample cell comes from a named source column or from fixed text, and may then pass through a
 * compiled transform. Process must run first, because it compiles the transforms and stores the
 * template that Create and Transform read. The static methods load and save templates as XML and
 * do not depend on Process.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Valvabex.Portal.Template;

namespace Valvabex.Portal.Runs
{
    public class RunExporter
    {
        public void Process(DataTable sourceTable, RunExportTemplate template)
        {
            Validations.NotNull(sourceTable, "sourceTable");
            Validations.NotNull(template, "template");

            // The transformer is rebuilt and compiled on every call, before Transform uses it to
            // run Execute on each cell.
            Transformer = new Transformer(template.Transforms);
            Transformer.Compile();

            // The template must be stored before Create and Transform run, because both read it
            // through this property.
            this.Template = template;

            this.HeaderTable = Create();
            this.SampleTable = Transform(sourceTable);
        }

        #region Properties

        protected Transformer Transformer { get; set; }

        public DataTable HeaderTable { get; private set; }

        public DataTable SampleTable { get; private set; }

        #endregion

        public static RunExportTemplate LoadTemplate(string filePath)
        {
            var serializer = new XmlSerializer(typeof(RunExportTemplate));

            RunExportTemplate template;
            using (var reader = new StreamReader(filePath))
            {
                template = (RunExportTemplate)serializer.Deserialize(reader);
            }

            return template;
        }

        public static void WriteTemplate(RunExportTemplate template, string filePath)
        {
            var serializer = new XmlSerializer(typeof(RunExportTemplate));

            using (var writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, template);
            }
        }

        public RunExportTemplate Template { get; set; }

        private DataTable Transform(DataTable sourceTable)
        {
            var outputTable = new DataTable();

            foreach (var column in this.Template.Columns)
            {
                outputTable.Columns.Add(column.Header);
            }

            foreach (DataRow row in sourceTable.Rows)
            {
                // Each source row yields LinesPerEntry output rows, so 3 source rows with
                // LinesPerEntry 2 give 6 rows, and each column's Lines is indexed by this line
                // number.
                for (int lineIndex = 0; lineIndex < this.Template.LinesPerEntry; lineIndex++)
                {
                    var transformedValues = new List<object>();

                    foreach (var column in this.Template.Columns)
                    {
                        var line = column.Lines[lineIndex];

                        string value;

                        // A named source column takes priority over Text, and a name the source
                        // table lacks raises TemplateException instead of leaving the cell empty.
                        if (line.SourceColumn != null)
                        {
                            if (!sourceTable.Columns.Contains(line.SourceColumn))
                            {
                                throw new TemplateException("Cannot find source column: " + line.SourceColumn);
                            }

                            var sourceIndex = sourceTable.Columns[line.SourceColumn].Ordinal;

                            value = row.GetString(sourceIndex);
                        }
                        else // Using default text as value.
                        {
                            value = line.Text;
                        }

                        // The transform runs on either value, whether it came from the source
                        // column or from the default text.
                        if (line.TransformID != null)
                        {
                            value = Transformer.Execute(line.TransformID, value);
                        }

                        transformedValues.Add(value);
                    }

                    // Values follow template column order, which matches the order in which the
                    // output columns were added.
                    outputTable.Rows.Add(transformedValues.ToArray());
                }
            }

            return outputTable;
        }

        private DataTable Create()
        {
            var headerTable = new DataTable();
            // Marks the table with ExcludeHeadersOnExport, so its generated Column_N names are
            // flagged as not part of the output.
            headerTable.ExtendedProperties.Add("ExcludeHeadersOnExport", true);

            // The width is that of the longest header row, so rows of 2 and 4 values give 4
            // columns and leave the shorter row's last two empty. An empty HeaderRows makes Max
            // throw.
            var columnCount = this.Template.HeaderRows.Max(r => r.HeaderColumns.Count);

            for (int i = 0; i < columnCount; i++)
            {
                var header = string.Format("Column_{0}", i + 1);
                headerTable.Columns.Add(header);
            }

            foreach (var headerRow in Template.HeaderRows)
            {
                var objectArray = headerRow.HeaderColumns.Select(c => c.Value).Cast<object>().ToArray();

                headerTable.Rows.Add(objectArray);
            }

            return headerTable;
        }
    }
}
