/*
 * Builds one extraction run report in memory and exports it with the TSV, PDF and Excel exporters,
 * checking each file name and a marker in the bytes. The Excel file is opened again to check its
 * checklist header text. The PDF exporter is checked to add pages when quantitation data for 48
 * positions is attached. Report is internal so that other tests in this assembly export the same
 * report.
 */
using System;
using System.Globalization;
using System.Text;
using Valvabex.ClientCore;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares;
using Valvabex.Results;
using SpreadsheetGear;
using Xunit;

namespace Ares.Tests
{
    public class ExportJobTests
    {
        internal static ExtractionRunReport Report()
        {
            // The run's start time and protocol display name, together with the instrument serial
            // below, form every exported file name; if any of them changes, the expected names
            // must change too.
            var run = new ProtocolRunInfo { ProtocolDisplayName = "Blood DNA", RunDateTimeUnspecified = new DateTime(2026, 12, 13, 10, 0, 0), Duration = TimeSpan.FromMinutes(35), UserID = "tech", Status = ProtocolRunStatus.Completed, Version = new Valvabex.Generics.Attributes.SupportedVersion(new Version(1, 0, 0)) };
            var position = new ExtractionPosition { PositionNumber = 1, IsInUse = true, SampleID = "S-001", ElutionTubeID = "E-001" };
            KitBox kit;
            // The catalog number parsed from this barcode is the text the Excel checklist header
            // has to show.
            KitBox.TryParseBarcode("AS1010LOT0012027-06", out kit);
            position.KitBox = kit;
            var system = new SystemInfo { AppName = "the extraction instrument", InstrumentName = "AresCSC48Sim", InstrumentSerialNo = "SIM0001", FirmwareRevision = "1" };
            // One position is in use with sample and tube IDs and one is empty, so exporters see
            // both kinds of rows.
            return new ExtractionRunReport(run, new[] { position, new ExtractionPosition { PositionNumber = 2 } }, system, new[] { new ChecklistItem { Name = "Door closed", IsConfirmed = true } }) { IsIVD = true, UserNotes = "ok" };
        }

        [Theory]
        [InlineData("Tsv", typeof(AresTsvExporter), ".txt", "S-001")]
        [InlineData("Pdf", typeof(AresPdfExporter), ".pdf", "%PDF")]
        [InlineData("Excel", typeof(AresExcelExporter), ".xlsx", "PK")]
        public void ExtractionReport_IsExported(string name, Type exporterType, string extension, string expected)
        {
            // The metadata names the exporter type by its full name; Create builds the exporter
            // from that metadata.
            var exporter = AresExporter.Create(new ExporterMetadata(name, exporterType.FullName, name, extension));

            var data = exporter.CreateExtractionRunReportFile(Report());

            Assert.Equal("SIM0001_2026-12-13_10-00-00_Blood DNA" + extension, data.Name);
            // The markers are the sample ID in the TSV text, the "%PDF" header of a PDF, and "PK",
            // which starts an xlsx because it is a zip archive.
            Assert.Contains(expected, Encoding.UTF8.GetString(data.Data));
            if (name == "Excel")
            {
                // The checklist's header: the catalog number in the text, no placeholder left.
                var header = Factory.GetWorkbookSet(CultureInfo.CurrentCulture).Workbooks.OpenFromMemory(data.Data).Worksheets[0].Cells
                    .Find("Catalog #", null, FindLookIn.Values, LookAt.Part, SearchOrder.ByRows, SearchDirection.Next, true);
                Assert.Equal(" Catalog #: AS1010 ", header.Value);
            }
        }

        [Fact]
        public void ExtractionReportPdf_QuantitationOfAllPositionsRunsOntoANewPage()
        {
            var exporter = AresExporter.Create(new ExporterMetadata("Pdf", typeof(AresPdfExporter).FullName, "Pdf", ".pdf"));
            var report = Report();
            var positions = new ExtractionPosition[48];
            var concentrations = new QuantitaionData[48];
            for (int i = 0; i < 48; i++)
            {
                // Position 1 reuses the report's in-use position, so only that row carries a
                // sample; the other 47 hold only their number.
                positions[i] = i == 0 ? report.ExtractionPositions[0] : new ExtractionPosition { PositionNumber = i + 1 };
                concentrations[i] = new QuantitaionData { Concentration = i, Unit = "ng/ul", Protocol = "dsDNA", Volume = "1" };
            }
            report = new ExtractionRunReport(report.RunInfo, positions, report.SystemInfo, report.Checklist) { UserNotes = "ok" };
            // The page count is measured first without quantitation, so the test checks pages
            // added rather than a fixed total that depends on the rest of the layout.
            var withoutQuantitation = PageCount(exporter.CreateExtractionRunReportFile(report).Data);
            report.Quantitations = new[] { new Quantitation { User = "tech", DateTime = new DateTime(2026, 12, 13), StandardUsed = "std", KitUsed = "kit", QuantitationPositions = concentrations } };

            var data = exporter.CreateExtractionRunReportFile(report);

            // 48 position rows, a blank row and 7 info rows: more than one page.
            Assert.Equal(withoutQuantitation + 2, PageCount(data.Data));
        }

        static int PageCount(byte[] pdf)
        {
            // Import mode is enough here because only PageCount is read.
            return PdfSharpCore.Pdf.IO.PdfReader.Open(new System.IO.MemoryStream(pdf), PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import).PageCount;
        }
    }
}
