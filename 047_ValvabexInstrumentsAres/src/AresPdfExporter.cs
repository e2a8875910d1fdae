/*
 * Builds PDF reports for extraction runs and service runs and returns each as bytes with a
 * generated file name. Each report method creates a document, draws a title and a gray rule, and
 * lays out system and run details as borderless key-value tables built by the base class. It then
 * adds content specific to the report and saves the document to memory. Extraction reports are
 * landscape and can add a user notes block and a separate quantitation page; service reports are
 * portrait with a parameter table and an optional signature area. The key-value tables share one
 * cell-layout handler that recolours text per cell, and all drawing reads the shared font, pen,
 * brush and spacing fields.
 */
using ComponentPro.Pdf;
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
using System.IO;
using System.Linq;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Relies on the base exporter for CreateSystemTable, CreateRunTable, CreateExtractionTable,
    /// BuildQuantitationTable and GenerateReportName; this class only decides layout and styling.
    /// </summary>
    public class AresPdfExporter : AresExporter
    {
        /// <summary>
        /// Call to create a document for an extraction run when exported as a PDF
        /// </summary>
        /// <param name="report">Data required to build an extraction report</param>
        /// <returns>Extraction report as file bytes</returns>
        public override ExportData CreateExtractionRunReportFile(ExtractionRunReport report)
        {
            //Initialize the pdf document and pdf page with its landscape configuration
            PdfDocument document = new PdfDocument();
            // Orientation is set on the document before the first page is added, so the page
            // measured below uses the landscape size.
            document.PageSettings.Orientation = PdfPageOrientation.Landscape;
            PdfPage currentPage = document.Pages.Add();

            //Calculate page size
            float cellZoneWidth = (currentPage.Graphics.ClientSize.Width - 2 * spaceWidth) / 4f;
            // The width is split into four column zones after removing two 10-point gaps: an
            // 800-point client width gives (800 - 20) / 4 = 195. The height below the 40-point
            // header and 10-point gap is split into three bands: a 560-point height gives (560 -
            // 50) / 3 = 170.
            float cellZoneHeight = (currentPage.Graphics.ClientSize.Height - headerHeight - spaceHeight) / 3f;

            //Extraction information
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;

            //Draw the header section
            currentPage.Graphics.DrawString(
                ResourcesAresCommon.ExtractionReportHeaderText,
                headerFont,
                PdfBrushes.Black,
                new PointF(currentPage.Graphics.ClientSize.Width / 2f - cellZoneWidth / 2f, 0));

            // The rule sits at half the header height, 20 points down, under the title drawn at
            // the top edge. The title's x of half the width minus half a zone puts it near the
            // centre.
            currentPage.Graphics.DrawLine(
                grayPen,
                new PointF(0, headerHeight / 2f),
                new PointF(currentPage.Graphics.ClientSize.Width, headerHeight / 2f));

            //Draw the instrument section
            var systemData = CreateSystemTable(systemInfo);
            // Transparent border pens keep the key-value rows free of grid lines, and two-point
            // padding spaces the text.
            var instrumentTable = new PdfSimpleTable
            {
                DataSource = systemData,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = font,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = borderPenTransparent,
                    CellPadding = 2
                }
            };
            // Subscribed before Draw so the handler can recolour each cell as it is laid out.
            instrumentTable.BeforeCellLayout += table_BeforeCellLayout;
            // Drawn in the first column zone, starting at y = 10 + 40 / 2 = 30 just below the
            // rule, and limited to one zone's width and height.
            instrumentTable.Draw(currentPage.Graphics, new RectangleF(0, spaceHeight + headerHeight / 2f, cellZoneWidth, cellZoneHeight));

            //Draw the run info section
            var runData = CreateRunTable(runInfo);
            var runInfoTable = new PdfSimpleTable
            {
                DataSource = runData,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = font,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = borderPenTransparent,
                    CellPadding = 2
                }
            };
            runInfoTable.BeforeCellLayout += table_BeforeCellLayout;
            // Run details go in the third zone: x = 2 * (10 + 195) = 410 for the example width,
            // which leaves the second zone empty.
            runInfoTable.Draw(currentPage.Graphics, new RectangleF(2 * (spaceWidth + cellZoneWidth), spaceHeight + headerHeight / 2f, cellZoneWidth, cellZoneHeight));

            //We can tell where to put the extractions table with this positions
            SizeF pageSize = currentPage.Graphics.ClientSize;
            // The extraction table's top is estimated from row counts rather than from measured
            // bounds: 20 points per row of the longer table plus 20. For example, 6 and 9 rows
            // give 9 * 20 + 20 = 200.
            int displacement = (Math.Max(instrumentTable.Rows.Count, runInfoTable.Rows.Count)) * 20 + 20;

            //Draw the results table
            var extractionData = CreateExtractionTable(report);

            // When the base class yields no extraction table, neither the table nor the user notes
            // are drawn, but quantitation data can still be appended below.
            if (extractionData != null)
            {
                // The layout result carries the page the table ended on and its bounds, and the
                // notes placement below depends on both.
                var layoutResult = DrawExtractionData(extractionData, currentPage, displacement);

                if (!string.IsNullOrEmpty(report.UserNotes))
                {
                    //Add a new page if we are out of space
                    SizeF textSize = font.MeasureString(report.UserNotes, currentPage.GetClientSize().Width);

                    // Notes need a header-height gap below the table plus their measured height.
                    // For example, a table ending at 400 with 60-point text gives 400 + 40 + 60 =
                    // 500, which overflows a 480-point page, so a new page is used. pageSize was
                    // taken from the first page and is reused for both rectangles.
                    if (layoutResult.Bounds.Bottom + headerHeight + textSize.Height > pageSize.Height)
                    {
                        // On a fresh page the notes start below a header-height margin and fill
                        // the rest of the page.
                        currentPage = document.Pages.Add();
                        currentPage.Graphics.DrawString(report.UserNotes, font, PdfBrushes.Black, new RectangleF(0f, headerHeight, pageSize.Width, pageSize.Height - headerHeight));
                    }
                    else
                    {
                        // The notes go on the page where the table ended, starting one header
                        // height below its bottom edge, because that page can differ from the
                        // first one.
                        currentPage = layoutResult.Page;
                        currentPage.Graphics.DrawString(report.UserNotes, font, PdfBrushes.Black, new RectangleF(0f, layoutResult.Bounds.Bottom + headerHeight, pageSize.Width, pageSize.Height - (layoutResult.Bounds.Bottom + headerHeight)));
                    }
                }
            }

            //Add quantitations data if they exist
            if (report.Quantitations != null)
            {
                // Quantitation data starts on its own new page after everything drawn above.
                AppendQuantitationData(document, report);
            }

            //Convert the pdf into a byte array and return it
            var stream = new MemoryStream();
            // The document is saved to a memory stream and its bytes are copied out before Close,
            // so the returned data is complete when the document is closed.
            document.Save(stream);
            var data = stream.ToArray();
            document.Close();

            // The file name is built from the run info and this exporter's metadata extension.
            return new ExportData() { Data = data, Name = GenerateReportName(report.RunInfo, Metadata.FileExtension) };
        }

        /// <summary>
        /// Draws the extraction results from the left edge at vpos on the given page, with gray
        /// grid lines and a shaded header row. Drawing to a page rather than into a fixed rectangle
        /// returns a layout result with the final page and bounds, which the caller uses to place
        /// the notes.
        /// </summary>
        private PdfSimpleTableLayoutResult DrawExtractionData(DataTable extractionData, PdfPage page, float vpos)
        {
            var extractionsTable = new PdfSimpleTable
            {
                DataSource = extractionData,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = extractionsHeaderFont,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = grayPen
                }
            };

            // Header cells use the regular font, black text and a light-gray background, while
            // body cells use extractionsHeaderFont from the default style.
            var headerStyle = new PdfCellStyle(font, PdfBrushes.Black, defaultStyleBorderPen);
            headerStyle.BackgroundBrush = extractionTableHeaderBackgroundBrush;
            extractionsTable.Style.HeaderStyle = headerStyle;
            extractionsTable.Style.ShowHeader = true;
            extractionsTable.Style.CellPadding = 2;

            // The first column's width is set before Draw, so the layout uses it.
            extractionsTable.Columns[0].Width = 5;

            return extractionsTable.Draw(page, new PointF(0, vpos));
        }

        /// <summary>
        /// Adds a page that repeats the extraction report title and rule, then draws the
        /// quantitation table built by the base class just below the rule. Unlike the side tables
        /// on the first page, this table shows a header row and is drawn to the page without a size
        /// limit.
        /// </summary>
        private void AppendQuantitationData(PdfDocument document, ExtractionRunReport report)
        {
            //Add a new page and set it as the current page
            PdfPage currentPage = document.Pages.Add();

            //Calculate page size
            float cellZoneWidth = (currentPage.Graphics.ClientSize.Width - 2 * spaceWidth) / 4f;

            //Draw the header section
            currentPage.Graphics.DrawString(
                ResourcesAresCommon.ExtractionReportHeaderText,
                headerFont,
                PdfBrushes.Black,
                new PointF(currentPage.Graphics.ClientSize.Width / 2 - cellZoneWidth / 2, 0));

            currentPage.Graphics.DrawLine(
                grayPen,
                new PointF(0, headerHeight / 2),
                new PointF(currentPage.Graphics.ClientSize.Width, headerHeight / 2));

            DataTable quantitationTable = BuildQuantitationTable(report);

            var table = new PdfSimpleTable
            {
                DataSource = quantitationTable,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = font,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = borderPenTransparent
                }
            };

            var headerStyle = new PdfCellStyle(font, PdfBrushes.Black, defaultStyleBorderPen);
            headerStyle.BackgroundBrush = extractionTableHeaderBackgroundBrush;
            table.Style.HeaderStyle = headerStyle;
            table.Style.ShowHeader = true;
            table.Style.CellPadding = 2;
            // The top is 10 + 40 / 2 = 30, the same offset the side tables use on the first page.
            table.Draw(currentPage, new PointF(0, spaceHeight + headerHeight / 2f));
        }

        /// <summary>
        /// Call to create a document for an service run when exported as a PDF
        /// </summary>
        /// <param name="report">Data required to build a service report</param>
        /// <returns>Service report as file bytes</returns>
        public override ExportData CreateServiceRunReportFile(ServiceRunReport report)
        {
            //Initialize the pdf document and pdf page with its portrait configuration
            PdfDocument document = new PdfDocument();
            // Portrait is set before the page is added, so the sizes below come from the portrait
            // client area.
            document.PageSettings.Orientation = PdfPageOrientation.Portrait;
            PdfPage currentPage = document.Pages.Add();

            //Protocol information
            ProtocolRunInfo runInfo = report.RunInfo;
            SystemInfo systemInfo = report.SystemInfo;

            //Calculate page size
            float cellZoneWidth = (currentPage.Graphics.ClientSize.Width - 2 * spaceWidth) / 2f;
            // The portrait page uses two column zones of (width - 20) / 2 and five bands of
            // (height - 50) / 5. For a 500 by 700 client area that gives zones 240 wide and bands
            // 130 tall.
            float cellZoneHeight = (currentPage.Graphics.ClientSize.Height - headerHeight - spaceHeight) / 5;

            //Draw header section
            currentPage.Graphics.DrawString(
                report.ReportTitle,
                headerFont,
                PdfBrushes.Black,
                new PointF(currentPage.Graphics.ClientSize.Width / 2f - cellZoneWidth / 4f, 0));

            // The title x uses a quarter zone rather than the half zone of the extraction report,
            // because the zones here are twice as wide.
            currentPage.Graphics.DrawLine(
                grayPen,
                new PointF(0, headerHeight / 2),
                new PointF(currentPage.Graphics.ClientSize.Width, headerHeight / 2));

            //Draw instrument section
            var systemData = CreateSystemTable(systemInfo);
            var instrumentTable = new PdfSimpleTable
            {
                DataSource = systemData,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = font,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = borderPenTransparent,
                    CellPadding = 2
                }
            };


            instrumentTable.BeforeCellLayout += table_BeforeCellLayout;
            // The instrument table fills the left zone from 50 points down (header 40 plus gap
            // 10), below the rule at 20.
            instrumentTable.Draw(currentPage.Graphics, new RectangleF(0, headerHeight + spaceHeight, cellZoneWidth, cellZoneHeight));

            //Draw the run info section
            var runData = CreateRunTable(runInfo);
            var runInfoTable = new PdfSimpleTable
            {
                DataSource = runData,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = font,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = borderPenTransparent,
                    CellPadding = 2
                }
            };

            runInfoTable.Columns[0].Width = 5;

            runInfoTable.BeforeCellLayout += table_BeforeCellLayout;
            // Run details take the right zone from x = cellZoneWidth with no gap, so the two
            // tables sit side by side.
            runInfoTable.Draw(currentPage.Graphics, new RectangleF(cellZoneWidth, headerHeight + spaceHeight, cellZoneWidth, cellZoneHeight));

            //Draw the parameters section
            DataTable parameters = new DataTable();
            // Column names must differ within a DataTable, so one space and two spaces are used as
            // blank-looking names.
            parameters.Columns.Add(" ");
            parameters.Columns.Add("  ");
            foreach (IParameter parameter in report.ParameterValues)
            {
                // The name is used when the display name is null or empty.
                string displayName = String.IsNullOrEmpty(parameter.DisplayName) ? parameter.Name : parameter.DisplayName;
                // Each row holds the label and the parameter's value object. An empty collection
                // leaves a table with columns only.
                parameters.Rows.Add(new object[] { displayName, parameter.Value });
            }
            var parametersTable = new PdfSimpleTable
            {
                DataSource = parameters,
                Style =
                {
                    DefaultStyle =
                    {
                        Font = font,
                        BorderPen = defaultStyleBorderPen
                    },
                    BorderOverlapStyle = PdfBorderOverlapStyle.Overlap,
                    BorderPen = borderPenTransparent,
                    CellPadding = 2
                }
            };

            parametersTable.BeforeCellLayout += table_BeforeCellLayout;
            // Parameters sit in the second band of the left column, one band height below the
            // instrument table's top.
            parametersTable.Draw(currentPage.Graphics, new RectangleF(0, headerHeight + spaceHeight + cellZoneHeight, cellZoneWidth, cellZoneHeight));

            //Draw the signature line and the date line
            if (report.ShowSignatureLine)
            {
                // The signature line runs from 20 points right of the left zone's width to the
                // right edge, 30 points above the bottom.
                currentPage.Graphics.DrawLine(
                    grayPen,
                    new PointF(cellZoneWidth + 2 * spaceWidth, currentPage.Graphics.ClientSize.Height - spaceHeight * 3),
                    new PointF(currentPage.Graphics.ClientSize.Width, currentPage.Graphics.ClientSize.Height - spaceHeight * 3));

                // The signature label starts at the line's left end, 20 points above the bottom
                // and so just below the line.
                currentPage.Graphics.DrawString(
                ResourcesAresCommon.ReportSignatureText,
                font,
                PdfBrushes.Black,
                new PointF(cellZoneWidth + 2 * spaceWidth, currentPage.Graphics.ClientSize.Height - headerHeight / 2));

                // The date label is placed 20 points in from the right edge on the same baseline
                // as the signature label.
                currentPage.Graphics.DrawString(
                    ResourcesAresCommon.ReportDateText,
                    font,
                    PdfBrushes.Black,
                    new PointF(currentPage.Graphics.ClientSize.Width - 2 * spaceWidth, currentPage.Graphics.ClientSize.Height - headerHeight / 2));
            }


            //Convert the pdf into a byte array and return it
            var stream = new MemoryStream();
            // As in the extraction report, the bytes are copied out before the document is closed.
            document.Save(stream);
            var data = stream.ToArray();
            document.Close();

            return new ExportData() { Data = data, Name = GenerateReportName(report.RunInfo, Metadata.FileExtension) };
        }


        #region Styles and Events

        /// <summary>
        /// Runs before each cell is laid out and changes the table's shared default style, so the
        /// colour chosen here applies to that cell. Completed and passing status values are green,
        /// and aborted and failing ones are red. Other first-column cells are black. The remaining
        /// cells are red when their row's first cell holds the abort reason label, and gray
        /// otherwise.
        /// </summary>
        private void table_BeforeCellLayout(object sender, BeforeCellLayoutEventArgs args)
        {
            // Only PdfSimpleTable senders are styled; any other sender is ignored.
            var table = sender as PdfSimpleTable;

            if (table != null)
            {
                // The font is set again for every cell, along with the colour below.
                table.Style.DefaultStyle.Font = font;

                //Color the status of this protocol run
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
                    // Use black for first-column table data.
                    table.Style.DefaultStyle.TextBrush = PdfBrushes.Black;
                }
                else
                {
                    // Use red for the abort reason, otherwise use gray.
                    if (table.DataSource is DataTable dataTable && dataTable.Rows[args.RowIndex][0].ToString() == ResourcesAresCommon.RunInfoAbortReason)
                    {
                        table.Style.DefaultStyle.TextBrush = redTextBrush;
                    }
                    else
                    {
                        table.Style.DefaultStyle.TextBrush = grayTextBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Cells whose text contains the catalog number label or the confirmed label are black, and
        /// all others are gray. It matches on contained text rather than on an exact value.
        /// </summary>
        private void checksTable_BeforeCellLayout(object sender, BeforeCellLayoutEventArgs args)
        {
            var table = sender as PdfSimpleTable;

            if (table != null)
            {
                table.Style.DefaultStyle.Font = font;

                //Color the status of this protocol run
                if (args.Value.Contains(ResourcesAresCommon.RunInfoCatalogNumber) || args.Value.Contains(ResourcesAresCommon.Confirmed))
                {
                    table.Style.DefaultStyle.TextBrush = PdfBrushes.Black;
                }
                else
                {
                    table.Style.DefaultStyle.TextBrush = grayTextBrush;
                }
            }
        }

        #endregion

        #region Fields

        //Pdf Basic styles
        private PdfTrueTypeFont font = new PdfTrueTypeFont(new Font("Calibri", 9, System.Drawing.FontStyle.Regular), true);
        /// <summary>
        /// Both fonts are 9-point regular Calibri. extractionsHeaderFont is used for extraction
        /// body cells, and font for their header row and for the other tables.
        /// </summary>
        private PdfTrueTypeFont extractionsHeaderFont = new PdfTrueTypeFont(new Font("Calibri", 9, System.Drawing.FontStyle.Regular), true);

        /// <summary>
        /// The 16-point bold font is used for the report titles.
        /// </summary>
        private PdfTrueTypeFont headerFont = new PdfTrueTypeFont(new Font("Calibri", 16, System.Drawing.FontStyle.Bold), true);
        /// <summary>
        /// The gray pen draws the rule under each title and the extraction table's grid.
        /// </summary>
        private PdfPen grayPen = new PdfPen(new PdfColor(192, 192, 192), 1);
        /// <summary>
        /// The transparent pens hide cell and table borders on the key-value and quantitation
        /// tables.
        /// </summary>
        private PdfPen borderPenTransparent = new PdfPen(PdfBrushes.Transparent, 0.5f);
        private PdfPen defaultStyleBorderPen = new PdfPen(PdfBrushes.Transparent, 0.5f);

        /// <summary>
        /// Slate gray is used for value cells that the handlers don't mark as status, abort reason
        /// or first column.
        /// </summary>
        private PdfSolidBrush grayTextBrush = new PdfSolidBrush(new PdfColor(112, 128, 144));
        private PdfSolidBrush greenTextBrush = new PdfSolidBrush(new PdfColor(0, 128, 0));
        private PdfSolidBrush redTextBrush = new PdfSolidBrush(new PdfColor(255, 0, 0));
        private PdfSolidBrush extractionHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(255, 214, 041));
        private PdfSolidBrush extractionTableHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(240, 240, 240));
        private PdfSolidBrush serviceHeaderBackgroundBrush = new PdfSolidBrush(new PdfColor(247, 150, 70));

        /// <summary>
        /// headerHeight is the title area and also the gap before user notes; half of it, 20, is
        /// where the rule is drawn. spaceWidth and spaceHeight are the 10-point gaps used in zone
        /// sizes and offsets.
        /// </summary>
        private float headerHeight = 40;
        private float spaceWidth = 10;
        private float spaceHeight = 10;
        #endregion
    }
}
