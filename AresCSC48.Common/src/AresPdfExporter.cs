/*
 * Renders extraction and service run reports as PDF bytes. The extraction report is a landscape
 * page with a title, three side-by-side tables (run, instrument, checklist), the extraction
 * results and user notes below them, and an optional quantitation table on a further page. The
 * service report is one portrait page with instrument, run and parameter tables and an optional
 * signature line. Table contents come from base-class builders such as CreateRunTable and
 * CreateSystemTable, and fonts follow the current culture. Two BeforeCellLayout handlers set text
 * colours by rewriting the table's shared default style just before each cell is laid out.
 */
using ComponentPro.Pdf;
using ComponentPro.Pdf.Fonts;
using ComponentPro.Pdf.Graphics;
using ComponentPro.Pdf.Tables;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Results;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;


namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Holds per-language fonts, pens, brushes and layout sizes as instance fields, so one exporter
    /// instance reuses them across reports and inside the cell-layout handlers.
    /// </summary>
    public class AresPdfExporter : AresExporter
    {
        #region ========= Fonts ========

        /// <summary>
        /// Three font sets (default, Korean and Chinese), each with a body, an extraction-header
        /// and a title font; the three Get*Font methods pick a set by the current culture's
        /// two-letter language code.
        /// </summary>
        PdfTrueTypeFont defaultFont = new PdfTrueTypeFont(new Font("Calibri", 9), true);
        PdfTrueTypeFont defaultExtractionsHeaderFont = new PdfTrueTypeFont(new Font("Calibri", 9), true);
        PdfTrueTypeFont defaultHeaderFont = new PdfTrueTypeFont(new Font("Calibri", 16, FontStyle.Bold), true);

        PdfTrueTypeFont KOfont = new PdfTrueTypeFont(new Font("Malgun Gothic", 9), true);
        PdfTrueTypeFont KOextractionsHeaderFont = new PdfTrueTypeFont(new Font("Malgun Gothic", 9), true);
        PdfTrueTypeFont KOheaderFont = new PdfTrueTypeFont(new Font("Malgun Gothic", 16, FontStyle.Bold), true);

        PdfTrueTypeFont ZHfont = new PdfTrueTypeFont(new Font("SimSun", 10), true);
        PdfTrueTypeFont ZHextractionsHeaderFont = new PdfTrueTypeFont(new Font("SimSun", 10), true);
        PdfTrueTypeFont ZHheaderFont = new PdfTrueTypeFont(new Font("SimSun", 17, FontStyle.Bold), true);
        #endregion

        #region ========= Brushes, Pens =======

        #region =========== Colors============
        /// <summary>
        /// Gray pen for the rule under each title, the signature line and the outer border of the
        /// extraction results table.
        /// </summary>
        PdfPen grayPen = new PdfPen(new PdfColor(192, 192, 192), 1f);
        /// <summary>
        /// Both border pens paint with a transparent brush, so the info tables are laid out with
        /// borders that do not show.
        /// </summary>
        PdfPen borderPenTransparent = new PdfPen(PdfBrushes.Transparent, 0.5f);
        PdfPen defaultStyleBorderPen = new PdfPen(PdfBrushes.Transparent, 0.5f);

        /// <summary>
        /// Text brushes that the cell-layout handlers swap into a table's default style: gray for
        /// ordinary values, green and red for status values.
        /// </summary>
        PdfSolidBrush grayTextBrush = new PdfSolidBrush(new PdfColor(112, 128, 144));
        PdfSolidBrush greenTextBrush = new PdfSolidBrush(new PdfColor(0, 128, 0));
        PdfSolidBrush redTextBrush = new PdfSolidBrush(new PdfColor(255, 0, 0));

        PdfSolidBrush extractionHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(255, 214, 41));
        /// <summary>
        /// Light gray fill for the header row of the extraction results and quantitation tables.
        /// </summary>
        PdfSolidBrush extractionTableHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
        PdfSolidBrush serviceHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(247, 150, 070));

        #endregion
        #endregion

        #region ======= Layout properties =====
        /// <summary>
        /// Title band height; the title rule is drawn at half of it, 20, and the extraction
        /// report's info tables start at spaceHeight plus that half, 12 + 20 = 32.
        /// </summary>
        float headerHeight = 40;
        /// <summary>
        /// Horizontal gap between side-by-side tables, and vertical gap below the title band.
        /// </summary>
        float spaceWidth = 10;
        float spaceHeight = 12;
        #endregion

        #region ========= Exporter(extraction) ========
        /// <summary>
        /// Splits the client width, minus two gaps, into quarter-width columns: the run table takes
        /// one, the system table one and the checklist table two. All three start at y = 32 and get
        /// a third of the remaining height. The extraction results go below them at an estimated
        /// height, followed by user notes, and the quantitation table, if present, goes on a new
        /// page.
        /// </summary>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            var font = this.GetFont();
            var headerFont = this.GetHeaderFont();
            var extractionsHeaderFont = this.GetExtractionsHeaderFont();

            //Creates a new PDF document
            PdfDocument document = new PdfDocument();
            document.PageSettings.Orientation = PdfPageOrientation.Landscape;

            //Adds a page to the document
            PdfPage page = document.Pages.Add();

            //default width, height for table, text..
            float paragraphWidth = (page.Graphics.ClientSize.Width - 2 * spaceWidth) / 4f;
            // Worked example for the width above: a client width of 800 gives (800 - 20) / 4 =
            // 195, so the tables sit at x = 0, 205 and 410, the last one 390 wide and ending
            // exactly at 800.
            float paragraphHeight = (page.Graphics.ClientSize.Height - headerHeight - spaceHeight) / 3f;

            //Get report data.
            var protocolRunInfo = report.RunInfo;
            var systemInfo = report.SystemInfo;

            //Create protocol report title.
            page.Graphics.DrawString(protocolRunInfo.ProtocolNameAndVersion, headerFont, PdfBrushes.Black, new PointF(page.Graphics.ClientSize.Width / 2f - paragraphWidth / 2f, 0));
            // The rule spans the full client width at y = 20, halfway down the title band.
            page.Graphics.DrawLine(grayPen, new PointF(0, headerHeight / 2f), new PointF(page.Graphics.ClientSize.Width, headerHeight / 2f));

            //Create run information table.
            var runTable = CreateRunTable(protocolRunInfo);

            PdfSimpleTable table1 = new PdfSimpleTable();
            table1.DataSource = runTable;
            table1.Style.DefaultStyle.Font = font;
            table1.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table1.Style.BorderPen = borderPenTransparent;
            table1.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            table1.Style.CellPadding = 2;
            // The handler recolours each cell's text by its value and column; see
            // table_BeforeCellLayout.
            table1.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            // Drawn on the page graphics inside a given rectangle, whereas the extraction and
            // quantitation tables are drawn on the page itself.
            var layout = table1.Draw(page.Graphics, new RectangleF(0, spaceHeight + headerHeight / 2, paragraphWidth, paragraphHeight));

            //Create instrument informatioin table.
            SizeF pageSize = page.Graphics.ClientSize;
            // Receives the report here, while the service report passes null in its place.
            var systemTable = CreateSystemTable(systemInfo, report);

            PdfSimpleTable table2 = new PdfSimpleTable();
            table2.DataSource = systemTable;
            table2.Style.DefaultStyle.Font = font;
            table2.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table2.Style.BorderPen = borderPenTransparent;
            table2.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            table2.Style.CellPadding = 2;
            table2.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            var layout1 = table2.Draw(page.Graphics, new RectangleF(spaceWidth + paragraphWidth, spaceHeight + headerHeight / 2, paragraphWidth, paragraphHeight));

            // The checklist table has its own handler, which colours cells by catalog-number and
            // confirmation text instead of status values.
            var checksTable = CreateCheckListsTable(report.Checklist, report.CatalogNumber);
             
            PdfSimpleTable table3 = new PdfSimpleTable();
            table3.DataSource = checksTable;
            table3.Style.DefaultStyle.Font = font;
            table3.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table3.Style.BorderPen = borderPenTransparent;
            table3.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            // This is the only side table given a header style: body font, black text and a
            // transparent border.
            table3.Style.HeaderStyle = new PdfCellStyle(font, PdfBrushes.Black, defaultStyleBorderPen);
            table3.Style.CellPadding = 2;
            table3.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.checksTable_BeforeCellLayout);
            // Starts at x = 2 * (spaceWidth + paragraphWidth) and is two columns wide, filling the
            // rest of the client width.
            var layout2 = table3.Draw(page.Graphics, new RectangleF(2 * (spaceWidth + paragraphWidth), spaceHeight + headerHeight / 2, 2 * paragraphWidth, paragraphHeight));

            // Vertical start for the extraction results: 20 points per row of the longer of the
            // run and system tables, plus 60. For 12 and 8 rows this gives 12 * 20 + 60 = 300.
            var maxRows = Math.Max(table2.Rows.Count, table1.Rows.Count) * 20 + 60;

            //Create extraction result informatioin table.
            var extractionData = CreateExtractionTable(report);
            // User notes are drawn only inside this branch, so they do not appear when no
            // extraction table is built.
            if (extractionData != null)
            {
                // The layout result gives the page and bounds where the results table ended, which
                // may be a later page.
                var extractionLayout = this.DrawExtractionData(extractionData, page, maxRows);

                // User Notes
                if (!String.IsNullOrEmpty(report.UserNotes))
                {
                    // Measures the notes wrapped to the full client width, to know how tall their
                    // block will be.
                    SizeF noteLayoutSize = font.MeasureString(report.UserNotes, page.GetClientSize().Width);
                    float notesTop;
                    // If the notes, placed one header height below the table, would run past the
                    // first page's client height, they start at y = 40 on a new page. For example,
                    // a bottom of 450, notes 100 tall and a height of 540 give 590 > 540.
                    if ((extractionLayout.Bounds.Bottom + headerHeight + noteLayoutSize.Height) > pageSize.Height)
                    {
                        page = document.Pages.Add();
                        notesTop = headerHeight;
                    }
                    else
                    {
                        // Otherwise the notes go on the page where the table ended, 40 points
                        // below it.
                        page = extractionLayout.Page;
                        notesTop = extractionLayout.Bounds.Bottom + headerHeight;
                    }
                    page.Graphics.DrawString(report.UserNotes, font, PdfBrushes.Black, new RectangleF(0, notesTop, page.GetClientSize().Width, noteLayoutSize.Height));
                }
            }
               
            // Quantitation data always starts on a page of its own, added after any notes page.
            if (report.Quantitations != null)
            {
                AppendQuantitationData(document, report);

            }

            //Save PDF                               
             MemoryStream ms = new MemoryStream();
            // The document is saved to a memory stream, and its bytes are copied out before Close.
            document.Save(ms);
            byte[] pdfData = ms.ToArray();
            document.Close();

            // The serial number is read null-conditionally, so a missing SystemInfo passes null to
            // GenerateReportName.
            return new ExportData() { Data = pdfData, Name = GenerateReportName(report.SystemInfo?.InstrumentSerialNo, report.RunInfo, this.Metadata.FileExtension) };
        }
        
        /// <summary>
        /// Create extraction results table.
        /// </summary>
        /// <param name="extractionData"> Data table of extraction results includes extraction number </param>
        /// <param name="page"> pdf page </param>
        /// <param name="vpos"> Vertical position for table start </param>
        /// <returns>PdfSimpleTableLayoutResult</returns>
        private PdfSimpleTableLayoutResult DrawExtractionData(DataTable extractionData, PdfPage page, float vpos)
        {
            var font = this.GetFont();
            var headerFont = this.GetHeaderFont();
            var extractionsHeaderFont = this.GetExtractionsHeaderFont();

            PdfSimpleTable ersTable = new PdfSimpleTable();
            ersTable.DataSource = extractionData;
            // Body cells use the extraction-header font and the header row uses the body font; the
            // two are built identically in each language set.
            ersTable.Style.DefaultStyle.Font = extractionsHeaderFont;
            ersTable.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            // Unlike the info tables, this one has a visible gray outer border.
            ersTable.Style.BorderPen = grayPen;
            ersTable.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;

            // Extraction Results Table
            PdfCellStyle headerStyle = new PdfCellStyle(font, PdfBrushes.Black, defaultStyleBorderPen);
            headerStyle.BackgroundBrush = extractionTableHeaderBackgroundBrush;
            ersTable.Style.HeaderStyle = headerStyle;
            ersTable.Style.ShowHeader = true;
            ersTable.Style.CellPadding = 2;
            ersTable.Columns[0].Width = 5;

            // Drawn on the page rather than on its graphics, so rows past the page bottom continue
            // on new pages; the caller uses the returned result to place the notes.
            return ersTable.Draw(page, new PointF(0, vpos));
        }

        /// <summary>
        /// Adds one portrait-agnostic page holding the quantitation table below a title rule, across
        /// the full client width; the table goes on onto new pages as needed.
        /// </summary>
        private void AppendQuantitationData(PdfDocument document, ExtractionRunReport report)
        {
            var font = this.GetFont();
            var headerFont = this.GetHeaderFont();
            var extractionsHeaderFont = this.GetExtractionsHeaderFont();

            //Adds a page to the document
            PdfPage page = document.Pages.Add();

            //default width, height for table, text..
            float paragraphWidth = (page.Graphics.ClientSize.Width - 2 * spaceWidth) / 4f;
            float paragraphHeight = (page.Graphics.ClientSize.Height - headerHeight - spaceHeight) / 3f;


            //Create PCR Plate Quantitation Results title.
            page.Graphics.DrawString(ResourcesAresCommon.ExtractionReportHeaderText, headerFont, PdfBrushes.Black, new PointF(page.Graphics.ClientSize.Width / 2f - paragraphWidth / 2f, 0));
            // Same title band as the first page: the title at the top, a gray rule at y = 20, and
            // the table starting at y = 32.
            page.Graphics.DrawLine(grayPen, new PointF(0, headerHeight / 2f), new PointF(page.Graphics.ClientSize.Width, headerHeight / 2f));


            //Create PCR Plate Quantitation Results information table.
            var quantiationTable = BuildQuantitationTable(report);

            PdfSimpleTable qtTable = new PdfSimpleTable();
            qtTable.DataSource = quantiationTable;
            // Styled like the side tables with transparent borders, but with a visible header row
            // on the light gray background used by the extraction results table.
            qtTable.Style.DefaultStyle.Font = font;
            qtTable.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            qtTable.Style.BorderPen = borderPenTransparent;
            qtTable.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            PdfCellStyle headerStyle = new PdfCellStyle(font, PdfBrushes.Black, defaultStyleBorderPen);
            headerStyle.BackgroundBrush = extractionTableHeaderBackgroundBrush;
            qtTable.Style.HeaderStyle = headerStyle;
            qtTable.Style.ShowHeader = true;
            qtTable.Style.CellPadding = 2;
            // Drawn onto the page so that rows past the page bottom go on onto new pages.
            qtTable.Draw(page, new PointF(0, spaceHeight + headerHeight / 2));
        }
        #endregion

        #region ========= Exporter(Service) ========

        /// <summary>
        /// Create Service PDF Report
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            var font = this.GetFont();
            var headerFont = this.GetHeaderFont();
            var extractionsHeaderFont = this.GetExtractionsHeaderFont();
                        
            //Creates a new PDF document
            PdfDocument document = new PdfDocument();
            document.PageSettings.Orientation = PdfPageOrientation.Portrait;

           //Adds a page to the document
            PdfPage page = document.Pages.Add();

            //Get Report data.
            var protocolRunInfo = report.RunInfo;
            var systemInfo = report.SystemInfo;

            //default width, height for table, text..
            float paragraphWidth = (page.Graphics.ClientSize.Width - 2 * spaceWidth) / 2f;
            // Portrait layout in two half-width columns. With a client width of 500,
            // paragraphWidth is (500 - 20) / 2 = 240, so the title starts at 250 - 60 = 190, the
            // system table sits at x = 0 and the run table at x = 240, each a fifth of the
            // remaining height tall.
            float paragraphHeight = (page.Graphics.ClientSize.Height - headerHeight - spaceHeight) / 5f;

            //Create report title.
            page.Graphics.DrawString(report.ReportTitle, headerFont, PdfBrushes.Black, new PointF(page.Graphics.ClientSize.Width / 2f - paragraphWidth / 4f, 0));
            page.Graphics.DrawLine(grayPen, new PointF(0, headerHeight / 2f), new PointF(page.Graphics.ClientSize.Width, headerHeight / 2f));

            //Create instrument information table.
            DataTable systemTable = CreateSystemTable(systemInfo, null);

            PdfSimpleTable table2 = new PdfSimpleTable();
            table2.DataSource = systemTable;
            table2.Style.DefaultStyle.Font = font;
            table2.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table2.Style.BorderPen = borderPenTransparent;
            table2.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            table2.Style.CellPadding = 2;
            table2.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            // Service tables start at headerHeight + spaceHeight = 52, lower than the extraction
            // report's 32.
            var layout2 = table2.Draw(page.Graphics, new RectangleF(0, headerHeight + spaceHeight, paragraphWidth, paragraphHeight));

            //Create run information table.
            var runTable = CreateRunTable(protocolRunInfo);

            PdfSimpleTable table1 = new PdfSimpleTable();
            table1.DataSource = runTable;
            table1.Style.DefaultStyle.Font = font;
            table1.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            table1.Style.BorderPen = borderPenTransparent;
            table1.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            table1.Style.CellPadding = 2;
            // Only the run table has its first column narrowed here.
            table1.Columns[0].Width = 5;
            table1.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            var layout1 = table1.Draw(page.Graphics, new RectangleF(paragraphWidth, headerHeight + spaceHeight, paragraphWidth, paragraphHeight));


            //Create system state information table
            var systemStateTable = new DataTable();
            // DataTable column names must be unique, so one space and two spaces give two distinct
            // headers that print as blanks.
            systemStateTable.Columns.Add(" ");
            systemStateTable.Columns.Add("  ");
            foreach (IParameter parameter in report.ParameterValues)
            {
                // Falls back to Name when a parameter has no display name.
                string name = string.IsNullOrEmpty(parameter.DisplayName) ? parameter.Name : parameter.DisplayName;
                // Each parameter becomes one row, with its value placed in the second column as
                // is.
                systemStateTable.Rows.Add(name, parameter.Value);
            }

            var systemStateLayout = new PdfSimpleTable();
            systemStateLayout.DataSource = systemStateTable;
            systemStateLayout.Style.DefaultStyle.Font = font;
            systemStateLayout.Style.BorderOverlapStyle = PdfBorderOverlapStyle.Overlap;
            systemStateLayout.Style.BorderPen = borderPenTransparent;
            systemStateLayout.Style.DefaultStyle.BorderPen = defaultStyleBorderPen;
            systemStateLayout.Style.CellPadding = 2;
            systemStateLayout.BeforeCellLayout += new BeforeCellLayoutEventHandler(this.table_BeforeCellLayout);
            // Placed one paragraph height below the system table's top, in the left column.
            var systemStateLayoutResult = systemStateLayout.Draw(page.Graphics, new RectangleF(0, headerHeight + spaceHeight + paragraphHeight, paragraphWidth, paragraphHeight));


            //Create signature line with signature and date labels.

            if (report.ShowSignatureLine)
            {
                // The signature line runs 36 points above the page bottom, from just right of the
                // left column to the right edge. The labels sit 20 points above the bottom, and
                // the date label starts 20 points in from the right edge.
                page.Graphics.DrawLine(grayPen, new PointF(paragraphWidth + 2 * spaceWidth, page.Graphics.ClientSize.Height - spaceHeight * 3), new PointF(page.Graphics.ClientSize.Width, page.Graphics.ClientSize.Height - spaceHeight * 3));
                page.Graphics.DrawString(ResourcesAresCommon.ReportSignatureText, font, PdfBrushes.Black, new PointF(paragraphWidth + 2 * spaceWidth, page.Graphics.ClientSize.Height - headerHeight / 2));
                page.Graphics.DrawString(ResourcesAresCommon.ReportDateText, font, PdfBrushes.Black, new PointF(page.Graphics.ClientSize.Width - 2 * spaceWidth, page.Graphics.ClientSize.Height - headerHeight / 2));
            }


            //Save PDF
            MemoryStream ms = new MemoryStream();
            document.Save(ms);
            byte[] pdfData = ms.ToArray();
            document.Close();

            // Named the same way as the extraction report.
            return new ExportData() { Data = pdfData, Name = GenerateReportName(report.SystemInfo?.InstrumentSerialNo, report.RunInfo, this.Metadata.FileExtension) };

        }
        #endregion

        #region  ========= Utility ============= 

        /// <summary>
        /// Report table font color decision.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void table_BeforeCellLayout(Object sender, BeforeCellLayoutEventArgs args)
        {
            var font = this.GetFont();
            var headerFont = this.GetHeaderFont();
            var extractionsHeaderFont = this.GetExtractionsHeaderFont();

            // The handler writes the table's shared default style rather than a per-cell style, so
            // each cell's colour is set just before it is laid out, and every branch sets a brush
            // so the previous cell's colour cannot carry over.
            PdfSimpleTable table = sender as PdfSimpleTable;
            if (table != null)
            {
                table.Style.DefaultStyle.Font = font;

                // Order of checks: a status value wins first (completed or pass is green, aborted
                // or fail is red), then any first-column cell is black, then a value whose row
                // label equals the abort-reason label is red, and everything else is gray.
                if (args.Value == ResourcesAresCommon.RunInfoCompleted || args.Value == ResourcesAresCommon.ParamTemplatePass)
                {
                    table.Style.DefaultStyle.TextBrush = greenTextBrush;
                }
                else if (args.Value == ResourcesAresCommon.RunInfoAborted || args.Value == ResourcesAresCommon.ParamTemplateFail)
                {
                    table.Style.DefaultStyle.TextBrush = redTextBrush;
                }
                else if (args.CellIndex == 0)
                {
                    table.Style.DefaultStyle.TextBrush = PdfBrushes.Black;
                }
                else
                {
                    var datatable = table.DataSource as DataTable;
                    // Reads the first cell of the same row in the data source as the row's label,
                    // so only the value beside the abort-reason label turns red.
                    if ((datatable != null) && (datatable.Rows[args.RowIndex][0].ToString()) == ResourcesAresCommon.RunInfoAbortReason)
                        table.Style.DefaultStyle.TextBrush = redTextBrush;
                    else
                        table.Style.DefaultStyle.TextBrush = grayTextBrush;
                }
            }
        }

        /// <summary>
        /// Checklist table font color decision.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void checksTable_BeforeCellLayout(Object sender, BeforeCellLayoutEventArgs args)
        {
            var font = this.GetFont();
            var headerFont = this.GetHeaderFont();
            var extractionsHeaderFont = this.GetExtractionsHeaderFont();

            PdfSimpleTable table = sender as PdfSimpleTable;
            if (table != null)
            {
                table.Style.DefaultStyle.Font = font;

                // Formatting the catalog-number resource with two empty arguments and trimming
                // leaves only its fixed text, so any cell containing that text, or the confirmed
                // text, is black and all others are gray.
                if (args.Value.Contains(string.Format(ResourcesAresCommon.RunInfoCatalogNumber, "", "").Trim()) || args.Value.Contains(ResourcesAresCommon.Confirmed))
                {
                    table.Style.DefaultStyle.TextBrush = PdfBrushes.Black;
                }
                else
                {
                    table.Style.DefaultStyle.TextBrush = grayTextBrush;
                }
            }
        }

        /// <summary>
        /// Get font. (depends on language)
        /// </summary>
        /// <returns></returns>
        private PdfTrueTypeFont GetFont()
        {
            // Checked against the current culture on each call, so the font set follows the
            // culture at the moment a report or cell is laid out: zh gets SimSun, ko gets Malgun
            // Gothic and all others get Calibri.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                return ZHfont;
            }
            else if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko")
            {
                return KOfont;
            }
            else
            {
                return defaultFont;
            }
        }

        /// <summary>
        /// Get header font. (depends on language)
        /// </summary>
        /// <returns></returns>
        private PdfTrueTypeFont GetHeaderFont()
        {
            // Same culture rule as GetFont, returning the bold title font of the chosen set.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                return ZHheaderFont;
            }
            else if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko")
            {
                return KOheaderFont;
            }
            else
            {
                return defaultHeaderFont;
            }
        }

        /// <summary>
        /// Get Extraction header font. (depends on language)
        /// </summary>
        /// <returns></returns>
        private PdfTrueTypeFont GetExtractionsHeaderFont()
        {
            // Same culture rule, returning the body font of the extraction results table.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                return ZHextractionsHeaderFont;
            }
            else if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko")
            {
                return KOextractionsHeaderFont;
            }
            else
            {
                return defaultExtractionsHeaderFont;
            }
        }
        #endregion
    }
}
