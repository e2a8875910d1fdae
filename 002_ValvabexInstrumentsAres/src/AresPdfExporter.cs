/*
 * Renders Ares run reports as PDF bytes. Extraction reports go on a landscape document: run,
 * system and checklist tables side by side, a wide extraction table below, optional user notes,
 * and an optional quantitation page. Service reports fill one portrait page with system, run and
 * parameter tables and an optional signature line. Table contents come from the inherited
 * Create...Table and BuildQuantitationTable methods, fonts are picked per call from the current
 * culture's language, and two BeforeCellLayout handlers recolour text cell by cell. Each report is
 * saved to memory and returned with a name from GenerateReportName.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using ComponentPro.Pdf;
    using ComponentPro.Pdf.Graphics;
    using ComponentPro.Pdf.Tables;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Results;

    /// <summary>
    /// Class AresPdfExporter.
    /// Implements the <see cref="AresExporter" />
    /// </summary>
    /// <seealso cref="AresExporter" />
    public class AresPdfExporter : AresExporter
    {
        /// <summary>
        /// The default font
        /// </summary>
        private PdfTrueTypeFont defaultFont = new PdfTrueTypeFont(new Font("Calibri", 9), true);

        /// <summary>
        /// The default extractions header font
        /// </summary>
        private PdfTrueTypeFont defaultExtractionsHeaderFont = new PdfTrueTypeFont(new Font("Calibri", 9), true);

        /// <summary>
        /// The default header font
        /// </summary>
        private PdfTrueTypeFont defaultHeaderFont = new PdfTrueTypeFont(new Font("Calibri", 16, FontStyle.Bold), true);

        /// <summary>
        /// The ko font
        /// </summary>
        private PdfTrueTypeFont KOfont = new PdfTrueTypeFont(new Font("Malgun Gothic", 9), true);

        /// <summary>
        /// The ko extractions header font
        /// </summary>
        private PdfTrueTypeFont KOextractionsHeaderFont = new PdfTrueTypeFont(new Font("Malgun Gothic", 9), true);

        /// <summary>
        /// The ko header font
        /// </summary>
        private PdfTrueTypeFont KOheaderFont = new PdfTrueTypeFont(new Font("Malgun Gothic", 16, FontStyle.Bold), true);

        /// <summary>
        /// The zh font
        /// </summary>
        private PdfTrueTypeFont ZHfont = new PdfTrueTypeFont(new Font("SimSun", 10), true);

        /// <summary>
        /// The zh extractions header font
        /// </summary>
        private PdfTrueTypeFont ZHextractionsHeaderFont = new PdfTrueTypeFont(new Font("SimSun", 10), true);

        /// <summary>
        /// The zh header font
        /// </summary>
        private PdfTrueTypeFont ZHheaderFont = new PdfTrueTypeFont(new Font("SimSun", 17, FontStyle.Bold), true);

        /// <summary>
        /// The gray pen
        /// </summary>
        private PdfPen grayPen = new PdfPen(new PdfColor(192, 192, 192), 1);

        /// <summary>
        /// The border pen transparent
        /// </summary>
        private PdfPen borderPenTransparent = new PdfPen(PdfBrushes.Transparent, 0.5f);

        /// <summary>
        /// The default style border pen
        /// </summary>
        private PdfPen defaultStyleBorderPen = new PdfPen(PdfBrushes.Transparent, 0.5f);

        /// <summary>
        /// The gray text brush
        /// </summary>
        private PdfSolidBrush grayTextBrush = new PdfSolidBrush(new PdfColor(112, 128, 144));

        /// <summary>
        /// The green text brush
        /// </summary>
        private PdfSolidBrush greenTextBrush = new PdfSolidBrush(new PdfColor(0, 128, 0));

        /// <summary>
        /// The red text brush
        /// </summary>
        private PdfSolidBrush redTextBrush = new PdfSolidBrush(new PdfColor(255, 0, 0));

        /// <summary>
        /// The extraction header background brush
        /// </summary>
        private PdfSolidBrush extractionHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(255, 214, 41));

        /// <summary>
        /// The extraction table header background brush
        /// </summary>
        private PdfSolidBrush extractionTableHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));

        /// <summary>
        /// The service header background brush
        /// </summary>
        private PdfSolidBrush serviceHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(247, 150, 70));

        /// <summary>
        /// The header height
        /// </summary>
        private float headerHeight = 40;

        /// <summary>
        /// The space width
        /// </summary>
        private float spaceWidth = 10;

        /// <summary>
        /// The space height
        /// </summary>
        private float spaceHeight = 10;

        /// <summary>
        /// Creates the extraction run report file.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns>ExportData.</returns>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            // Fonts are resolved once per report from CultureInfo.CurrentCulture, so a Chinese or
            // Korean culture switches the title and the tables to SimSun or Malgun Gothic.
            PdfFont currentFont = this.GetFont();
            PdfFont currentHeaderFont = this.GetHeaderFont();
            PdfFont currentExtractionsHeaderFont = this.GetExtractionsHeaderFont();
            PdfDocument document = new PdfDocument();
            document.PageSettings.Orientation = PdfPageOrientation.Landscape;
            PdfPage page = document.Pages.Add();
            // The top row holds four width units separated by two gaps. With a client width of
            // 800, tableWidth is (800 - 20) / 4 = 195: the run table sits at x 0, the system table
            // at 205, and the two-unit checklist table at 410 with width 390, ending exactly at
            // 800.
            float tableWidth = (page.Graphics.ClientSize.Width - (2 * this.spaceWidth)) / 4;
            // The height left after the 40-point header band and one gap is split in three: one
            // third for the top row and two thirds for the extraction table. With a client height
            // of 550, tableHeigth is (550 - 50) / 3 ≈ 166.7.
            float tableHeigth = (page.Graphics.ClientSize.Height - this.headerHeight - this.spaceHeight) / 3;

            ProtocolRunInfo info = report.RunInfo;
            SystemInfo sysInfo = report.SystemInfo;

            // The title starts half a table width left of centre at the top edge (400 - 97.5 =
            // 302.5 in the 800-wide example). The start point is fixed, not centred on the
            // measured text.
            page.Graphics.DrawString(report.RunInfo.ProtocolNameAndVersion, currentHeaderFont, PdfBrushes.Black, new PointF((page.Graphics.ClientSize.Width / 2) - (tableWidth / 2), 0f));

            // The separator runs across the full width at y 20, half the header band. The top
            // tables start at spaceHeight + 20 = 30, just below it.
            page.Graphics.DrawLine(this.grayPen, new PointF(0, this.headerHeight / 2), new PointF(page.Graphics.ClientSize.Width, this.headerHeight / 2));

            var tableData = this.CreateRunTable(info);

            // The run and system tables share transparent borders, 2-point padding and the same
            // colouring handler, so they differ only in data and x position.
            PdfSimpleTable table = new PdfSimpleTable();
            table.DataSource = tableData;
            table.Style.DefaultStyle.Font = currentFont;
            table.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table.Style.BorderPen = this.borderPenTransparent;
            table.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            table.Style.CellPadding = 2;
            table.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            table.Draw(page.Graphics, new RectangleF(0, this.spaceHeight + (this.headerHeight / 2), tableWidth, tableHeigth));

            // Write System info
            var tableData2 = this.CreateSystemTable(sysInfo, report);

            PdfSimpleTable table2 = new PdfSimpleTable();
            table2.DataSource = tableData2;
            table2.Style.DefaultStyle.Font = currentFont;
            table2.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table2.Style.BorderPen = this.borderPenTransparent;
            table2.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            table2.Style.CellPadding = 2;
            table2.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            table2.Draw(page.Graphics, new RectangleF(this.spaceWidth + tableWidth, this.spaceHeight + (this.headerHeight / 2), tableWidth, tableHeigth));

            // Write checks lists
            var tableData3 = this.CreateCheckListsTable(report.Checklist, report.CatalogNumber);

            PdfSimpleTable table3 = new PdfSimpleTable();
            table3.DataSource = tableData3;
            table3.Style.DefaultStyle.Font = currentFont;
            table3.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table3.Style.BorderPen = this.borderPenTransparent;
            table3.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            // This is the only top-row table that shows its header row, styled in the culture font
            // with black text and transparent borders.
            table3.Style.ShowHeader = true;

            PdfCellStyle cellstyle3 = new PdfCellStyle(currentFont, PdfBrushes.Black, this.defaultStyleBorderPen);
            table3.Style.HeaderStyle = cellstyle3;
            table3.Style.CellPadding = 2;
            // This table uses its own handler, which matches substrings instead of whole cell
            // values.
            table3.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.checksTable_BeforeCellLayout);

            table3.Draw(page.Graphics, new RectangleF(2 * (this.spaceWidth + tableWidth), this.spaceHeight + (this.headerHeight / 2), 2 * tableWidth, tableHeigth));

            var tableData4 = this.CreateExtractionTable(report);

            // Write extraction results list
            PdfSimpleTable table4 = new PdfSimpleTable();
            table4.DataSource = tableData4;
            // The body font comes from GetExtractionsHeaderFont, while the header row uses the
            // regular culture font on a light gray background. The outer border uses the gray pen,
            // unlike the transparent borders of the other tables.
            table4.Style.DefaultStyle.Font = currentExtractionsHeaderFont;
            table4.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table4.Style.BorderPen = this.grayPen;
            table4.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;

            PdfCellStyle cellstyle4 = new PdfCellStyle(currentFont, PdfBrushes.Black, this.defaultStyleBorderPen);
            cellstyle4.BackgroundBrush = this.extractionTableHeaderBackgroundBrush;
            table4.Style.HeaderStyle = cellstyle4;

            table4.Style.ShowHeader = true;
            table4.Style.CellPadding = 2;

            // Add some extra space for first column
            table4.Columns[0].Width = 5;

            // The table is drawn on the page rather than on its Graphics, and the returned layout
            // result is used below to place the notes. It starts at tableHeigth + 40 and gets two
            // thirds of the height: with the 550 example, it spans 206.7 to 540.
            PdfSimpleTableLayoutResult nextTableLayout = table4.Draw(page, new RectangleF(0f, tableHeigth + (this.spaceHeight * 4), page.Graphics.ClientSize.Width, tableHeigth * 2));

            // Notes are measured at full client width with defaultFont. If they would run past the
            // bottom, they go on a fresh page at y 40: for example, a table ending at 520 plus
            // notes 40 high gives 560 > 550. Otherwise they go on the page where the table ended,
            // one gap below it.
            if (!string.IsNullOrEmpty(report.UserNotes))
            {
                var size = this.defaultFont.MeasureString(report.UserNotes, page.GetClientSize().Width);
                float usersNotesTop;
                if ((nextTableLayout.Bounds.Bottom + size.Height) > page.Graphics.ClientSize.Height)
                {
                    page = document.Pages.Add();
                    usersNotesTop = this.headerHeight;
                }
                else
                {
                    page = nextTableLayout.Page;
                    usersNotesTop = nextTableLayout.Bounds.Bottom + this.spaceHeight;
                }

                page.Graphics.DrawString(report.UserNotes, this.defaultFont, PdfBrushes.Black, new RectangleF(0, usersNotesTop, page.GetClientSize().Width, size.Height));
            }

            // Quantitation data, when present, always gets its own page appended after everything
            // drawn above.
            if (report.Quantitations != null)
            {
                this.AppendQuantitationData(document, report);
            }

            // Save the document into stream.
            MemoryStream ms = new MemoryStream();
            // Save must run before Close. ToArray copies the stream contents into the array that
            // is returned.
            document.Save(ms);
            var result = ms.ToArray();
            document.Close();

            // The file name comes from GenerateReportName, using the run info and the file
            // extension in this exporter's metadata.
            return new ExportData()
            {
                Data = result,
                Name = GenerateReportName(report.RunInfo, this.Metadata.FileExtension)
            };
        }

        /// <summary>
        /// Appends the quantitation data.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="report">The report.</param>
        private void AppendQuantitationData(PdfDocument document, ExtractionRunReport report)
        {
            // A new page is added unconditionally, so this section follows the notes or the
            // extraction table. Its title placement and rule line repeat the first page's
            // quarter-width arithmetic.
            PdfPage page = document.Pages.Add();
            float tableWidth = (page.Graphics.ClientSize.Width - (2 * this.spaceWidth)) / 4;
            page.Graphics.DrawString(
                ResourcesAresCommon.ExtractionReportHeaderText,
                this.defaultHeaderFont,
                PdfBrushes.Black,
                new PointF((page.Graphics.ClientSize.Width / 2) - (tableWidth / 2), 0f));
            page.Graphics.DrawLine(this.grayPen, new PointF(0, this.headerHeight / 2), new PointF(page.Graphics.ClientSize.Width, this.headerHeight / 2));
            var tableData = this.BuildQuantitationTable(report);

            PdfSimpleTable table = new PdfSimpleTable();
            table.DataSource = tableData;
            // This table, its header and the title use the default Calibri fonts regardless of
            // culture. No BeforeCellLayout handler is attached, so there is no per-cell
            // recolouring.
            table.Style.DefaultStyle.Font = this.defaultFont;
            table.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table.Style.BorderPen = this.borderPenTransparent;
            table.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            PdfCellStyle headerCellStyle = new PdfCellStyle(this.defaultFont, PdfBrushes.Black, this.defaultStyleBorderPen);
            headerCellStyle.BackgroundBrush = this.extractionTableHeaderBackgroundBrush;
            table.Style.HeaderStyle = headerCellStyle;
            table.Style.ShowHeader = true;

            table.Style.CellPadding = 2;

            // The target rectangle starts at y 30 but is given the full client height.
            table.Draw(page, new RectangleF(0, this.spaceHeight + (this.headerHeight / 2), page.Graphics.ClientSize.Width, page.Graphics.ClientSize.Height));
        }

        /// <summary>
        /// Creates the service run report file.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns>ExportData.</returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            PdfFont currentFont = this.GetFont();
            PdfFont currentHeaderFont = this.GetHeaderFont();
            PdfDocument document = new PdfDocument();
            document.PageSettings.Orientation = PdfPageOrientation.Portrait;
            PdfPage page = document.Pages.Add();
            ProtocolRunInfo info = report.RunInfo;
            SystemInfo sysInfo = report.SystemInfo;

            // A single portrait page is split into two columns, each half of the width left after
            // the gaps. With a client width of 520, tableWidth is (520 - 20) / 2 = 250.
            float tableWidth = (page.Graphics.ClientSize.Width - (2 * this.spaceWidth)) / 2;
            // Rows are a fifth of the height below the header band and gap. With a client height
            // of 750, tableHeigth is (750 - 50) / 5 = 140.
            float tableHeigth = (page.Graphics.ClientSize.Height - this.headerHeight - this.spaceHeight) / 5;

            // The title starts a quarter table width left of centre: 260 - 62.5 = 197.5 in the
            // example.
            page.Graphics.DrawString(info.ProtocolNameAndVersion, currentHeaderFont, PdfBrushes.Black, new PointF((page.Graphics.ClientSize.Width / 2) - (tableWidth / 4), 0f));
            page.Graphics.DrawLine(this.grayPen, new PointF(0, this.headerHeight / 2), new PointF(page.Graphics.ClientSize.Width, this.headerHeight / 2));

            // The system table is built with a null report here, whereas the extraction path
            // passes its report.
            var tableData = this.CreateSystemTable(sysInfo, null);

            PdfSimpleTable table = new PdfSimpleTable();
            table.DataSource = tableData;
            table.Style.DefaultStyle.Font = currentFont;
            table.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table.Style.BorderPen = this.borderPenTransparent;
            table.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            table.Style.CellPadding = 2;
            table.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            // System info goes in the right column at x = tableWidth (250), directly against the
            // left column with no gap. It starts at y 50, below the whole header band, rather than
            // at 30 as on the extraction page.
            table.Draw(page.Graphics, new RectangleF(tableWidth, this.headerHeight + this.spaceHeight, tableWidth, tableHeigth));

            var tableData2 = this.CreateRunTable(info);

            PdfSimpleTable table2 = new PdfSimpleTable();
            table2.DataSource = tableData2;
            table2.Style.DefaultStyle.Font = currentFont;
            table2.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table2.Style.BorderPen = this.borderPenTransparent;
            table2.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            table2.Style.CellPadding = 2;

            // Add some extra space for first column
            table2.Columns[0].Width = 5;

            table2.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);

            // Run info fills the left column at the same top as the system table.
            table2.Draw(page.Graphics, new RectangleF(0, this.headerHeight + this.spaceHeight, tableWidth, tableHeigth));

            DataTable table3 = new DataTable();
            // A DataTable needs distinct column names, so one and two spaces are used, giving
            // columns with no visible names.
            table3.Columns.Add(" ");
            table3.Columns.Add("  ");

            foreach (var item in report.ParameterValues)
            {
                // An empty or null DisplayName falls back to the parameter's Name. Values are
                // added as they are.
                string paramName = string.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName;
                table3.Rows.Add(new object[] { paramName, item.Value });
            }

            PdfSimpleTable table4 = new PdfSimpleTable();
            table4.DataSource = table3;
            table4.Style.DefaultStyle.Font = currentFont;
            table4.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table4.Style.BorderPen = this.borderPenTransparent;
            table4.Style.DefaultStyle.BorderPen = this.defaultStyleBorderPen;
            table4.Style.CellPadding = 2;
            table4.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            // The parameter table sits in the left column, one row below the run table's slot: at
            // y 50 + 140 = 190 in the example.
            table4.Draw(page.Graphics, new RectangleF(0, this.headerHeight + this.spaceHeight + tableHeigth, tableWidth, tableHeigth));

            // The rule runs from x = tableWidth + 20 to the right edge at 30 points above the
            // bottom. The signature label is drawn at 20 points above the bottom under the rule's
            // start, and the date label at 20 points from the right edge. In the example the rule
            // is at y 720 and the labels at 730.
            if (report.ShowSignatureLine)
            {
                page.Graphics.DrawLine(this.grayPen, new PointF(tableWidth + (2 * this.spaceWidth), page.Graphics.ClientSize.Height - (this.spaceHeight * 3)), new PointF(page.Graphics.ClientSize.Width, page.Graphics.ClientSize.Height - (this.spaceHeight * 3)));
                page.Graphics.DrawString(ResourcesAresCommon.ReportSignatureText, currentFont, PdfBrushes.Black, new PointF(tableWidth + (2 * this.spaceWidth), page.Graphics.ClientSize.Height - (this.headerHeight / 2)));
                page.Graphics.DrawString(ResourcesAresCommon.ReportDateText, currentFont, PdfBrushes.Black, new PointF(page.Graphics.ClientSize.Width - (2 * this.spaceWidth), page.Graphics.ClientSize.Height - (this.headerHeight / 2)));
            }

            // Save the document into stream.
            MemoryStream ms = new MemoryStream();
            document.Save(ms);
            var result = ms.ToArray();
            document.Close();

            return new ExportData()
            {
                Data = result,
                Name = GenerateReportName(report.RunInfo, this.Metadata.FileExtension)
            };
        }

        /// <summary>
        /// Tables the before cell layout.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void table_BeforeCellLayout(object sender, BeforeCellLayoutEventArgs args)
        {
            // This handler runs before each cell is laid out. It resets the table's default font
            // and text brush every time, so the brush it picks depends on the current cell's
            // value, column and row.
            PdfFont currentFont = this.GetFont();
            var table = sender as PdfSimpleTable;
            if (table != null)
            {
                table.Style.DefaultStyle.Font = currentFont;

                // The comparisons use exact equality against localized resource texts. A value
                // turns green or red only when it matches one of them entirely.
                if (args.Value == ResourcesAresCommon.RunInfoCompleted || args.Value == ResourcesAresCommon.ParamTemplatePass)
                {
                    table.Style.DefaultStyle.TextBrush = this.greenTextBrush;
                }
                else if (args.Value == ResourcesAresCommon.RunInfoAborted || args.Value == ResourcesAresCommon.ParamTemplateFail)
                {
                    table.Style.DefaultStyle.TextBrush = this.redTextBrush;
                }
                else
                {
                    // Column 0 holds labels and stays black. Other columns are gray unless their
                    // row's first cell is the abort-reason label, which makes the abort reason's
                    // value red.
                    if (args.CellIndex == 0)
                    {
                        table.Style.DefaultStyle.TextBrush = PdfBrushes.Black;
                    }
                    else
                    {
                        // If the data source is not a DataTable, value cells fall back to gray.
                        var dataTable = table.DataSource as DataTable;
                        if (dataTable != null && dataTable.Rows[args.RowIndex][0].ToString() == ResourcesAresCommon.RunInfoAbortReason)
                        {
                            table.Style.DefaultStyle.TextBrush = this.redTextBrush;
                        }
                        else
                        {
                            table.Style.DefaultStyle.TextBrush = this.grayTextBrush;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checkses the table before cell layout.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void checksTable_BeforeCellLayout(object sender, BeforeCellLayoutEventArgs args)
        {
            // The font is reset before every cell, as in table_BeforeCellLayout.
            PdfFont currentFont = this.GetFont();
            var table = sender as PdfSimpleTable;
            if (table != null)
            {
                table.Style.DefaultStyle.Font = currentFont;

                // Contains matches substrings, so any cell whose text includes the catalog-number
                // label or the confirmed text is drawn black. Every other cell is gray.
                if (args.Value.Contains(ResourcesAresCommon.RunInfoCatalogNumber) || args.Value.Contains(ResourcesAresCommon.Confirmed))
                {
                    table.Style.DefaultStyle.TextBrush = PdfBrushes.Black;
                }
                else
                {
                    table.Style.DefaultStyle.TextBrush = this.grayTextBrush;
                }
            }
        }

        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <returns>PdfFont.</returns>
        private PdfFont GetFont()
        {
            // Chinese is checked before Korean. Every other language falls back to Calibri 9,
            // while Chinese uses SimSun 10 and Korean Malgun Gothic 9.
            PdfFont result = this.defaultFont;
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                result = this.ZHfont;
            }
            else if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko")
            {
                result = this.KOfont;
            }

            return result;
        }

        /// <summary>
        /// Gets the header font.
        /// </summary>
        /// <returns>PdfFont.</returns>
        private PdfFont GetHeaderFont()
        {
            // This follows the same language order as GetFont for the 16-point bold title fonts,
            // with SimSun at 17 for Chinese.
            PdfFont result = this.defaultHeaderFont;
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                result = this.ZHheaderFont;
            }
            else if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko")
            {
                result = this.KOheaderFont;
            }

            return result;
        }

        /// <summary>
        /// Gets the extractions header font.
        /// </summary>
        /// <returns>PdfFont.</returns>
        private PdfFont GetExtractionsHeaderFont()
        {
            // This follows the same language order as GetFont. The extraction table's body fonts
            // have the same faces and sizes as the regular fonts but are held in separate
            // instances.
            PdfFont result = this.defaultExtractionsHeaderFont;
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                result = this.ZHextractionsHeaderFont;
            }
            else if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko")
            {
                result = this.KOextractionsHeaderFont;
            }

            return result;
        }
    }
}
