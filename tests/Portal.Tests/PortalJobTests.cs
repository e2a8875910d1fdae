/*
 * Runs Portal import and export jobs on files in the Data folder. The cases save readings as CSV
 * from the data logger view model, import a concentration sheet through an .xlsx file, import
 * labware positions, write a run export through a template, and try the settings screen's
 * connection test. Sheet and Table turn comma-separated files into DataTables. Private members are
 * called through reflection, and the failure cases change a loaded template and expect
 * TemplateException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Valvabex.Instruments.DataLogger.ViewModels;
using Valvabex.Portal;
using Valvabex.Portal.Concentration;
using Valvabex.Portal.Labware;
using Valvabex.Portal.Labware.Parser;
using Valvabex.Portal.Repository;
using Valvabex.Portal.Runs;
using Xunit;

namespace Portal.Tests
{
    public class PortalJobTests
    {
        /// <summary>
        /// Data files are resolved under Data in the test assembly's base directory.
        /// </summary>
        static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);

        /// <summary>A sheet as the parsers get it: one row per line, one text cell per field.</summary>
        static DataTable Sheet(string name)
        {
            var lines = File.ReadAllLines(Data(name));
            var table = new DataTable();
            // The width is the largest field count of any line, so every row gets the same number
            // of columns.
            var width = lines.Max(l => l.Split(',').Length);
            for (var i = 0; i < width; i++) table.Columns.Add("Column" + (i + 1));
            foreach (var line in lines)
            {
                var cells = line.Split(',');
                // Short lines are padded with empty strings; for example, "a,b" in a 4-wide sheet
                // becomes a, b, "", "".
                table.Rows.Add(cells.Concat(Enumerable.Repeat("", width - cells.Length)).ToArray<object>());
            }
            return table;
        }

        /// <summary>A sheet whose first line names the columns.</summary>
        static DataTable Table(string name)
        {
            var sheet = Sheet(name);
            var table = new DataTable();
            // Column names come from the first row's cells as strings, and a duplicate name would
            // make Columns.Add throw. The remaining rows are copied as they stand.
            foreach (var cell in sheet.Rows[0].ItemArray) table.Columns.Add(cell.ToString());
            foreach (var row in sheet.Rows.Cast<DataRow>().Skip(1)) table.Rows.Add(row.ItemArray);
            return table;
        }

        [Fact]
        public void DataLogger_SavesQuantusReadingsAsCsv()
        {
            // The invariant culture fixes the decimal point in the written concentrations, giving
            // 12.5 rather than 12,5.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The environment variable set here names the readings file used on activation.
            Environment.SetEnvironmentVariable("QUANTUS_READINGS_FILE", Data("quantus-readings.txt"));
            var log = new LogViewModel(null, null);
            // The home screen is shown: the parser opens and delivers the readings, then reports connected,
            // which sets the WPF status image (PresentationFramework, not under Mono).
            Record.Exception(() => log.IsActive = true);

            // Record.Exception swallows any exception from activation, so this count is what shows
            // that both readings arrived.
            Assert.Equal(2, log.Results.Count);
            // ExecuteSave opens Documents\QuantusData.csv and hands it to SaveResults; its error path
            // shows a WPF message box, which Mono cannot compile, so the writer is handed in here.
            var file = Path.Combine(Path.GetTempPath(), "QuantusData.csv");
            using (var writer = new StreamWriter(file))
            {
                // SaveResults is private, so it is invoked by reflection with the writer as its
                // only argument. The using block flushes and closes the file before it is read.
                typeof(LogViewModel).GetMethod("SaveResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(log, new object[] { writer });
            }

            var lines = File.ReadAllLines(file);
            File.Delete(file);
            // The file holds one header line and one line per reading, and the leading Sample ID
            // field is empty in both.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Sample ID,Protocol,Concentration,Unit,", lines[0]);
            Assert.StartsWith(",dsDNA,12.5,ng/ul,", lines[1]);
            Assert.StartsWith(",RNA,3.25,ng/ul,", lines[2]);
        }

        [Fact]
        public void ConcentrationImport_WideSheetGivesOneEntryPerSampleAndMappedTarget()
        {
            var template = ConcentrationParser.LoadTemplateFile(Data("concentration-template.xml"));
            var parser = ConcentrationParser.Create(template);

            // The sheet goes through an .xlsx file, written and read back by the Portal's FileReader.
            var sheet = Sheet("concentration.csv");
            sheet.ExtendedProperties.Add("ExcludeHeadersOnExport", true);
            var xlsx = Path.Combine(Path.GetTempPath(), "concentration.xlsx");
            // The workbook is saved to memory in Open XML format and written as bytes to a
            // temporary .xlsx file, which is deleted after parsing.
            File.WriteAllBytes(xlsx, FileReader.CreateWorkbook(new[] { sheet }).SaveToMemory(SpreadsheetGear.FileFormat.OpenXMLWorkbook));

            // Parse takes the loaded workbook together with the template the parser was created
            // from.
            var data = parser.Parse(FileReader.LoadExcelFile(xlsx), template);
            File.Delete(xlsx);

            // The wide sheet gives one entry per sample and mapped target, ordered by sample and
            // then by target. A zero concentration still yields an entry, and values are formatted
            // with the invariant culture.
            Assert.Equal(new[] { "S1/Autosomal/2.5", "S1/Y/1.25", "S2/Autosomal/0", "S2/Y/0.5" },
                data.Select(d => $"{d.SampleID}/{d.Target}/{d.Concentration.ToString(CultureInfo.InvariantCulture)}"));
        }

        [Fact]
        public void ConcentrationImport_TemplateWithoutConcentrationColumnsIsRejected()
        {
            var template = ConcentrationParser.LoadTemplateFile(Data("concentration-template.xml"));
            // With every TargetConcentration column removed, Create rejects the template before
            // any parsing.
            template.Columns.RemoveAll(c => c.Type == "TargetConcentration");

            Assert.Throws<TemplateException>(() => ConcentrationParser.Create(template));
        }

        [Fact]
        public void LabwareImport_ReadsPositionsAndTransformsSampleIDs()
        {
            var template = SampleImportParser.LoadTemplateFile(Data("labware-template.xml"));

            // RowSampleParser takes the plain sheet directly, without going through a workbook.
            var samples = new RowSampleParser(template).Parse(Sheet("labware.csv"));

            Assert.Equal(new[] { "1:S-001:AS1440", "35:S-002:AS1440" },
                samples.Select(s => $"{s.Index}:{s.SampleID}:{s.CatalogNumber}"));
        }

        [Fact]
        public void RunExportTemplate_WritesHeaderTransformedFilteredRows()
        {
            var template = RunExportTemplateProcessor.LoadTemplate(Data("run-export-template.xml"));
            var processor = new RunExportTemplateProcessor();

            // ProcessSourceData fills SampleTable and Filename from the header-named table and the
            // template, and the exporter then renders SampleTable as delimited text.
            processor.ProcessSourceData(Table("runs.csv"), template);
            var text = new CustomRunExporter(template).CreateDelimitedText(processor.SampleTable);

            Assert.Equal("Run_PL-42", processor.Filename);
            // A value holding a double quote is wrapped in quotes with the inner quote doubled,
            // and the split drops empty lines.
            Assert.Equal(new[] { "[Sample Setup]", "Well,Sample Name,Task", "W1,S1,UNKNOWN", "W2,\"S\"\"2\",UNKNOWN" },
                text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void RunExportTemplate_UnknownSourceColumnFails()
        {
            var template = RunExportTemplateProcessor.LoadTemplate(Data("run-export-template.xml"));
            // The column line is pointed at a source column the table lacks, so processing must
            // throw TemplateException.
            template.Columns[1].Lines[0].SourceColumn = "Barcode";

            Assert.Throws<TemplateException>(() => new RunExportTemplateProcessor().ProcessSourceData(Table("runs.csv"), template));
        }

        [Fact]
        public void LabwareImport_TransformThatDoesNotCompileFails()
        {
            var template = SampleImportParser.LoadTemplateFile(Data("labware-template.xml"));
            // The first transform is replaced with code that calls a method that does not exist.
            template.Transforms[0].Code = "s => s.NoSuchMethod()";

            var e = Assert.Throws<TemplateException>(() => new RowSampleParser(template).Parse(Sheet("labware.csv")));
            // The message names the transform that failed, here the one called upper.
            Assert.StartsWith("Cannot compile transform: upper", e.Message);
        }

        [Fact]
        public void PortalSettings_ConnectionTestReachesTheServerNamed()
        {
            // The settings screen's connection test with integrated security and the user name and password
            // left untouched, against a port where no SQL Server listens: the failure its handler reports.
            var settings = new Valvabex.Portal.UI.ViewModels.PortalAdminViewModel(null, null) { ServerName = "127.0.0.1,1", Database = "Portal", IntegratedSecurity = true };
            // TestConnection is private and takes no arguments, so it is bound to this instance as
            // an Action.
            var testConnection = typeof(Valvabex.Portal.UI.ViewModels.PortalAdminViewModel).GetMethod("TestConnection", BindingFlags.NonPublic | BindingFlags.Instance);

            // Any DbException subtype satisfies the assertion.
            Assert.ThrowsAny<System.Data.Common.DbException>((Action)testConnection.CreateDelegate(typeof(Action), settings));
        }
    }
}
