/*
 * Turns each DataTable of a DataSet into a report definition in XML, written by one XmlWriter pass
 * into a StringBuilder and returned as a UTF-8 MemoryStream. Generate writes the data source, the
 * page settings, one data set per table and then a body holding one table per DataTable, with an
 * extra page header for Consumables reports. Column widths come from GDI+ measurements of the
 * header text and of every cell value. CellColors and Padding are small holders read by
 * GeneraTextBox when it styles cells. SqlConnectionData keeps SQL Server connection details with
 * the password stored only in encrypted form, under one key shared by all instances.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Valvabex.Portal.UI
{
    /// <summary>
    /// Builds a report definition from the tables of a data set.
    /// </summary>
    public class ReportGenerator
    {
        /// <summary>
        /// Read in table order twice: AddDataSet declares a data set per table, and the body loop
        /// draws a table per table.
        /// </summary>
        private DataSet dataSet;
        /// <summary>
        /// Chooses the layout: the default value stacks all tables at one spot, Consumables adds an
        /// offset and a page header, and any other value only steps tables down.
        /// </summary>
        private ReportType reportType;
        /// <summary>
        /// Fixed en-US culture keeps decimal points in measurements such as "2.5cm" whatever the
        /// machine culture.
        /// </summary>
        private CultureInfo ci = new CultureInfo("en-US");
        /// <summary>
        /// Serves as the data source name, as its reference and as the DataSourceName of every
        /// query.
        /// </summary>
        private string dsName = "";
        /// <summary>
        /// Only used as the text of the Consumables page header.
        /// </summary>
        private string reportTitle = "";
        /// <summary>
        /// Bound to the rd prefix on the root element and used for the designer-only elements such
        /// as TypeName, DefaultName and DrawGrid.
        /// </summary>
        private string nsRd = "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner";
        private string ns = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition";

        /// <summary>
        /// Only stores the arguments; a null dataSet fails when Generate first reads its tables,
        /// not here.
        /// </summary>
        public ReportGenerator(DataSet dataSet, string dsName, string reportTitle, ReportType reportType)
        {
            this.dataSet = dataSet;
            this.dsName = dsName;
            this.reportTitle = reportTitle;
            this.reportType = reportType;
        }

        /// <summary>
        /// Each call builds a new document and a new stream positioned at the start, which the
        /// caller then owns. Elements go out in a fixed order: DataSources, page settings,
        /// DataSets, Body, then the optional PageHeader.
        /// </summary>
        public Stream Generate()
        {
            string reportXml;
            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // With CheckCharacters on, a character that XML forbids in a table name, column name
            // or title makes the writer throw instead of producing a broken document.
            settings.CheckCharacters = true;
            settings.CloseOutput = true;
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineChars = "\r\n";
            settings.NewLineHandling = NewLineHandling.Replace;
            settings.NewLineOnAttributes = false;
            settings.OmitXmlDeclaration = false;

            XmlWriter writer = XmlWriter.Create(builder, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("Report", ns);
            // Declaring the rd prefix once on the root lets the later designer elements share it
            // instead of each carrying its own declaration.
            writer.WriteAttributeString("xmlns", "rd", "", nsRd);
            AddDataSource(writer, dsName);

            // Sizes are in centimetres, except paddings, which GeneraTextBox writes in points.
            // minColumnWidth is a floor in GenerateTable but a cap in GenerateTitleTable.
            float textBoxHeight = 0.73492f;
            float minColumnWidth = 3f;
            float consumablesTop = 1f;
            Padding textBoxPadding = new Padding(3f, 3f, 3f, 3f);
            Padding headerPadding = new Padding(5f, 5f, 5f, 5f);
            SizeF pageSize = new SizeF(21f, 29.5f);
            Padding margin = new Padding(0.5f, 0.5f, 0.5f, 0.5f);

            // The same size is passed twice, so the interactive size equals the printed page, 21cm
            // by 29.5cm.
            GenerateSettingsHeader(writer, pageSize, pageSize, margin);
            // Data sets are named after their tables, and each body table refers back to one of
            // them through DataSetName, so both must come from the same DataSet.
            AddDataSet(writer, dataSet, dsName);

            writer.WriteStartElement("Body");
            writer.WriteElementString("ColumnSpacing", "1cm");
            writer.WriteElementString("Height", "5cm");
            writer.WriteStartElement("ReportItems");

            // Every table gets the same nominal width and height; only top changes while the loop
            // runs.
            float left = 0f;
            float top = 0f;
            float width = 13.25397f;
            float height = 2.98941f;
            // Consumables reports start 0.2cm from the left and 1cm down; every other type starts
            // at the origin.
            if (reportType == ReportType.Consumables)
            {
                left = 0.2f;
                top = consumablesTop;
            }

            // Offsets add up across the loop. With a non-default, non-Consumables type and tables
            // data, title, data, the tops are 0, 1.99294 and then 1.99294 + 0.74735 = 2.74029cm.
            // With the default type, "tableTitle_" tables are drawn as ordinary grids.
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                DataTable table = dataSet.Tables[i];
                // The default ReportType stacks every table at the same position with no spacing;
                // only the other types step the top offset between tables.
                if (reportType == default(ReportType))
                {
                    GenerateTable(writer, table, table.TableName, new RectangleF(left, top, width, height), textBoxPadding, headerPadding, textBoxHeight, minColumnWidth);
                }
                else if (!table.TableName.Contains("tableTitle_"))
                {
                    if (i > 0)
                    {
                        // Data tables move down by a quarter of the nominal table height, so with
                        // 2.98941 the step is about 0.747cm; the first table (i == 0) never moves.
                        top += height / 4f;
                    }
                    GenerateTable(writer, table, table.TableName, new RectangleF(left, top, width, height), textBoxPadding, headerPadding, textBoxHeight, minColumnWidth);
                }
                else
                {
                    if (i > 0)
                    {
                        // Title tables move down by two thirds of the table height, about 1.993cm
                        // with 2.98941, leaving more room before a title than before a data grid.
                        top += height / 1.5f;
                    }
                    GenerateTitleTable(writer, table, table.TableName, new RectangleF(left, top, width, height), textBoxPadding, headerPadding, textBoxHeight, minColumnWidth);
                }
            }

            // Closes ReportItems and then Body; the page header must follow Body as a sibling
            // inside Report.
            writer.WriteEndElement();
            writer.WriteEndElement();

            if (reportType == ReportType.Consumables)
            {
                // The header is printed on the first and last pages as well, 1cm high, and holds a
                // single text box showing reportTitle.
                writer.WriteStartElement("PageHeader");
                writer.WriteElementString("PrintOnFirstPage", "true");
                writer.WriteElementString("PrintOnLastPage", "true");
                writer.WriteElementString("Height", "1cm");
                writer.WriteStartElement("ReportItems");
                // RectangleF.Empty makes the text box write no position or size, so it takes its
                // placement from the header.
                GeneraTextBox(writer, "textboxpageHeader", RectangleF.Empty, new Padding(8f, 8f, 8f, 8f), new CellColors(Color.White, Color.Black), reportTitle, "None");
                // Closes the header's ReportItems, then the PageHeader itself.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            // Closes the Report root. Flush and Close must come before the builder is read, or the
            // text may be incomplete.
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();

            // XmlWriter over a StringBuilder always declares utf-16; the text is rewritten to say
            // utf-8 because the returned bytes are UTF-8 encoded.
            reportXml = builder.ToString().Replace("utf-16", "utf-8");
            // The bytes are encoded to match the rewritten declaration; the caller must dispose
            // the stream.
            return new MemoryStream(Encoding.UTF8.GetBytes(reportXml));
        }

        /// <summary>
        /// Measures text in a 10pt generic sans-serif font on a 1x1 bitmap; the result is in
        /// millimetres because PageUnit is set before measuring.
        /// </summary>
        private SizeF GetDynamicSize(string s)
        {
            // Called once per header and once per cell value, so the work grows with rows times
            // columns.
            Font font = new Font(FontFamily.GenericSansSerif, 10f);
            Graphics graphics = Graphics.FromImage(new Bitmap(1, 1));
            graphics.PageUnit = GraphicsUnit.Millimeter;
            SizeF size = graphics.MeasureString(s, font);
            graphics.Dispose();
            return size;
        }

        /// <summary>
        /// Writes a single table row, Header or Details, with one text-box cell per column. Header
        /// cells show the literal column name; detail cells hold a field expression.
        /// </summary>
        private void GenerateTablePart(TablePart tablePart, XmlWriter writer, DataTable dt, Padding padding, float height)
        {
            string partName = "";
            string valueFormat = "";
            string value = "";
            CellColors colors = null;
            // A TablePart other than the three cases leaves partName empty, and WriteStartElement
            // then throws on the empty name.
            switch (tablePart)
            {
                case TablePart.Header:
                    partName = "Header";
                    valueFormat = "{0}";
                    // Only the colour's Name reaches the XML, so the hex string given to
                    // Color.FromName is written unchanged as the header background, behind white
                    // text.
                    colors = new CellColors(Color.FromName("#939FAB"), Color.White);
                    break;
                case TablePart.Details:
                    partName = "Details";
                    // For a column "Qty" this yields "=Fields!Qty.Value", read from the data set
                    // that shares the table's name. Details keep null colours, so GeneraTextBox
                    // gives them its grey defaults.
                    valueFormat = "=Fields!{0}.Value";
                    break;
                case TablePart.Footer:
                    partName = "Footer";
                    valueFormat = "{0}";
                    break;
            }

            writer.WriteStartElement(partName);
            if (tablePart == TablePart.Header)
            {
                // Repeats the column names at the top of every page the table spans.
                writer.WriteElementString("RepeatOnNewPage", "true");
            }
            writer.WriteStartElement("TableRows");
            writer.WriteStartElement("TableRow");
            // Written with the en-US culture, so 0.93492 becomes "0.93492cm" on any machine.
            writer.WriteElementString("Height", height.ToString(ci) + "cm");
            writer.WriteStartElement("TableCells");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                writer.WriteStartElement("TableCell");
                writer.WriteStartElement("ReportItems");
                // Text box names join part, table name and column index, so they stay unique only
                // while table names differ.
                string textBoxName = "textbox" + partName + dt.TableName + i;
                // DateTime detail cells are formatted with the current culture's short date and
                // time patterns, while numbers written elsewhere use en-US.
                if (partName == "Details" && dt.Columns[i].DataType == typeof(DateTime))
                {
                    // The expression is built without a leading "=" because it is wrapped in
                    // Format. Under en-US patterns "M/d/yyyy" and "h:mm tt", a column "Date" gives
                    // =Format(Fields!Date.Value, "M/d/yyyy h:mm tt"). The culture at generation
                    // time is fixed into the report.
                    value = string.Format("Fields!{0}.Value", dt.Columns[i].ColumnName);
                    string formattedValue = string.Format("=Format({0}, \"{1} {2}\")", value, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
                    GeneraTextBox(writer, textBoxName, RectangleF.Empty, padding, colors, formattedValue, "Solid");
                }
                else
                {
                    // Gives the literal column name for headers and the field expression for
                    // non-date detail cells.
                    value = string.Format(valueFormat, dt.Columns[i].ColumnName);
                    GeneraTextBox(writer, textBoxName, RectangleF.Empty, padding, colors, value, "Solid");
                }
                // Closes the cell's ReportItems and then the TableCell.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // Closes TableCells, TableRow, TableRows and the part element, in that order.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same row layout as GenerateTablePart, but with no border, white-on-white header text and
        /// black detail text on white. DateTime values get no special formatting here.
        /// </summary>
        private void GenerateTitleTablePart(TablePart tablePart, XmlWriter writer, DataTable dt, Padding padding, float height)
        {
            string partName = "";
            string valueFormat = "";
            string value = "";
            CellColors colors = null;
            switch (tablePart)
            {
                case TablePart.Header:
                    partName = "Header";
                    valueFormat = "{0}";
                    colors = new CellColors(Color.White, Color.White);
                    break;
                case TablePart.Details:
                    partName = "Details";
                    valueFormat = "=Fields!{0}.Value";
                    colors = new CellColors(Color.White, Color.Black);
                    break;
                case TablePart.Footer:
                    partName = "Footer";
                    valueFormat = "{0}";
                    break;
            }

            writer.WriteStartElement(partName);
            if (tablePart == TablePart.Header)
            {
                writer.WriteElementString("RepeatOnNewPage", "true");
            }
            writer.WriteStartElement("TableRows");
            writer.WriteStartElement("TableRow");
            writer.WriteElementString("Height", height.ToString(ci) + "cm");
            writer.WriteStartElement("TableCells");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                writer.WriteStartElement("TableCell");
                writer.WriteStartElement("ReportItems");
                value = string.Format(valueFormat, dt.Columns[i].ColumnName);
                // Border style "None" keeps title cells without visible borders, unlike the
                // "Solid" grid cells.
                GeneraTextBox(writer, "textbox" + partName + dt.TableName + i, RectangleF.Empty, padding, colors, value, "None");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Emits a bordered grid named "table_" plus the table name, bound to the data set that
        /// shares the table's name. It writes measured column widths, then a header row and a
        /// detail row, and no footer.
        /// </summary>
        private void GenerateTable(XmlWriter writer, DataTable dt, string tableName, RectangleF tableDimensions, Padding paddingTextBox, Padding paddingHeader, float heightTextBox, float MinWidth)
        {
            writer.WriteStartElement("Table");
            writer.WriteAttributeString("Name", "table_" + tableName);
            writer.WriteStartElement("Style");
            writer.WriteStartElement("BorderColor");
            writer.WriteElementString("Default", "#FF939FAB");
            writer.WriteEndElement();
            writer.WriteStartElement("BorderStyle");
            writer.WriteElementString("Default", "Solid");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteElementString("Top", tableDimensions.Top.ToString(ci) + "cm");
            writer.WriteElementString("Left", tableDimensions.Left.ToString(ci) + "cm");
            writer.WriteElementString("Width", tableDimensions.Width.ToString(ci) + "cm");
            writer.WriteElementString("Height", tableDimensions.Height.ToString(ci) + "cm");
            // Has to match the Name given to this table's DataSet in AddDataSet.
            writer.WriteElementString("DataSetName", dt.TableName);
            writer.WriteStartElement("TableColumns");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                writer.WriteStartElement("TableColumn");
                float contentWidth = 0f;
                if (dt.Rows.Count > 0)
                {
                    // MeasureString works in millimetres here, so dividing by 10 gives
                    // centimetres; 0.2cm is added as slack. A 45mm value yields 4.7cm.
                    contentWidth = GetDynamicSize(dt.Rows[0][i].ToString()).Width / 10f + 0.2f;
                    // The first row is measured again here. The loop keeps the widest value, so
                    // that is harmless.
                    foreach (DataRow row in dt.Rows)
                    {
                        float rowWidth = GetDynamicSize(row[i].ToString()).Width / 10f + 0.2f;
                        if (rowWidth > contentWidth)
                        {
                            contentWidth = rowWidth;
                        }
                    }
                }
                DataColumn column = dt.Columns[i];
                float columnWidth = 0f;
                // The header gets 0.3cm of slack rather than 0.2cm, so a header of equal measured
                // length wins ties against content.
                float headerWidth = GetDynamicSize(column.ColumnName).Width / 10f + 0.3f;
                // The column takes the wider of content and header, never narrower than MinWidth
                // (3cm from Generate). With no rows contentWidth stays 0, so the header or minimum
                // decides.
                if (contentWidth > headerWidth)
                {
                    if (contentWidth < MinWidth)
                    {
                        columnWidth = MinWidth;
                    }
                    else
                    {
                        columnWidth = contentWidth;
                    }
                }
                else if (headerWidth < MinWidth)
                {
                    columnWidth = MinWidth;
                }
                else
                {
                    columnWidth = headerWidth;
                }
                // For example, content of 4.7cm with a 2.8cm header gives 4.7cm, while content of
                // 1.2cm with the same header rises to the 3cm floor.
                writer.WriteElementString("Width", columnWidth.ToString(ci) + "cm");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // The header row is fixed at 0.93492cm, 0.2cm taller than the default detail row, and
            // uses the larger header padding.
            GenerateTablePart(TablePart.Header, writer, dt, paddingHeader, 0.93492f);
            GenerateTablePart(TablePart.Details, writer, dt, paddingTextBox, heightTextBox);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Lays out a borderless table for titles. Column widths come from the same measurements as
        /// GenerateTable, but MaxWidth caps content instead of setting a floor.
        /// </summary>
        private void GenerateTitleTable(XmlWriter writer, DataTable dt, string tableName, RectangleF tableDimensions, Padding paddingTextBox, Padding paddingHeader, float heightTextBox, float MaxWidth)
        {
            writer.WriteStartElement("Table");
            writer.WriteAttributeString("Name", "table_" + tableName);
            writer.WriteStartElement("Style");
            writer.WriteStartElement("BorderColor");
            // White border colour and style None make the table frame invisible.
            writer.WriteElementString("Default", "#FFFFFF");
            writer.WriteEndElement();
            writer.WriteStartElement("BorderStyle");
            writer.WriteElementString("Default", "None");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteElementString("Top", tableDimensions.Top.ToString(ci) + "cm");
            writer.WriteElementString("Left", tableDimensions.Left.ToString(ci) + "cm");
            writer.WriteElementString("Width", tableDimensions.Width.ToString(ci) + "cm");
            writer.WriteElementString("Height", tableDimensions.Height.ToString(ci) + "cm");
            writer.WriteElementString("DataSetName", dt.TableName);
            writer.WriteStartElement("TableColumns");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                writer.WriteStartElement("TableColumn");
                float contentWidth = 0f;
                if (dt.Rows.Count > 0)
                {
                    contentWidth = GetDynamicSize(dt.Rows[0][i].ToString()).Width / 10f + 0.2f;
                    foreach (DataRow row in dt.Rows)
                    {
                        float rowWidth = GetDynamicSize(row[i].ToString()).Width / 10f + 0.2f;
                        if (rowWidth > contentWidth)
                        {
                            contentWidth = rowWidth;
                        }
                    }
                }
                DataColumn column = dt.Columns[i];
                float columnWidth = 0f;
                float headerWidth = GetDynamicSize(column.ColumnName).Width / 10f + 0.3f;
                // In title tables the limit is a cap, not a floor: content wider than MaxWidth is
                // cut to it, yet a header wider than the cap is kept at full width.
                if (contentWidth > headerWidth)
                {
                    if (contentWidth > MaxWidth)
                    {
                        columnWidth = MaxWidth;
                    }
                    else
                    {
                        columnWidth = contentWidth;
                    }
                }
                else
                {
                    columnWidth = headerWidth;
                }
                // With the 3cm cap, content of 4.7cm against a 2.8cm header gives 3cm. Content of
                // 1.2cm gives 2.8cm from the header, with no floor applied.
                writer.WriteElementString("Width", columnWidth.ToString(ci) + "cm");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // A zero-height header row with white-on-white text keeps the table structure while
            // hiding the column names.
            GenerateTitleTablePart(TablePart.Header, writer, dt, paddingHeader, 0f);
            GenerateTitleTablePart(TablePart.Details, writer, dt, paddingTextBox, heightTextBox);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Declares one data set per DataTable, named after the table. Each column becomes a field
        /// whose name and DataField are both the column name, and every query points at the single
        /// data source named dsName.
        /// </summary>
        private void AddDataSet(XmlWriter writer, DataSet dataSet, string dsName)
        {
            writer.WriteStartElement("DataSets");
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                DataTable table = dataSet.Tables[i];
                writer.WriteStartElement("DataSet");
                writer.WriteAttributeString("Name", table.TableName);
                writer.WriteStartElement("Fields");
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    writer.WriteStartElement("Field");
                    writer.WriteAttributeString("Name", table.Columns[j].ColumnName);
                    writer.WriteElementString("DataField", table.Columns[j].ColumnName);
                    // Each field records its CLR type name in the report designer namespace.
                    writer.WriteElementString("rd", "TypeName", nsRd, table.Columns[j].DataType.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("Query");
                writer.WriteElementString("DataSourceName", dsName);
                // Empty command text: rows come from the supplied DataSet, not from a query.
                writer.WriteElementString("CommandText", "");
                writer.WriteElementString("rd", "DataSourceName", nsRd, "true");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Declares the only data source; its name and its reference are both dsName, and every
        /// DataSet query names it.
        /// </summary>
        private void AddDataSource(XmlWriter writer, string dsName)
        {
            writer.WriteStartElement("DataSources");
            writer.WriteStartElement("DataSource");
            writer.WriteAttributeString("Name", dsName);
            writer.WriteElementString("DataSourceReference", dsName);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one text box whose designer DefaultName equals its Name. CanGrow lets the box
        /// grow taller for long text, and the writer escapes any XML-special characters in value.
        /// </summary>
        private void GeneraTextBox(XmlWriter writer, string textboxName, RectangleF dimensions, Padding padding, CellColors colors, string value, string borderStyle = "Solid")
        {
            writer.WriteStartElement("Textbox");
            writer.WriteAttributeString("Name", textboxName);
            writer.WriteElementString("rd", "DefaultName", nsRd, textboxName);
            // A rectangle of all zeros counts as Empty as well, so a box at the origin with no
            // size writes no position either.
            if (dimensions != RectangleF.Empty)
            {
                writer.WriteElementString("Top", dimensions.Top.ToString(ci) + "cm");
                writer.WriteElementString("Left", dimensions.Left.ToString(ci) + "cm");
                writer.WriteElementString("Width", dimensions.Width.ToString(ci) + "cm");
                writer.WriteElementString("Height", dimensions.Height.ToString(ci) + "cm");
            }
            writer.WriteElementString("CanGrow", "true");
            writer.WriteElementString("Value", value);
            // Without padding no Style is written at all, so colours and border style are skipped
            // as well.
            if (padding != null)
            {
                writer.WriteStartElement("Style");
                writer.WriteStartElement("BorderColor");
                writer.WriteElementString("Default", "#939FAB");
                writer.WriteEndElement();
                writer.WriteStartElement("BorderStyle");
                writer.WriteElementString("Default", borderStyle);
                writer.WriteEndElement();
                if (colors != null)
                {
                    // Writes the colour names as they were given, e.g. "White" for a named colour
                    // or the hex string from FromName.
                    writer.WriteElementString("Color", colors.ForegroundColor.Name);
                    writer.WriteElementString("BackgroundColor", colors.BackgroundColor.Name);
                }
                else
                {
                    // Null colours fall back to dark grey text on light grey, which is what detail
                    // cells of data tables get.
                    writer.WriteElementString("Color", "#4A4949");
                    writer.WriteElementString("BackgroundColor", "#E6E6E6");
                }
                // Padding values are points, e.g. 5 becomes "5pt" for header cells and 3 becomes
                // "3pt" for detail cells.
                writer.WriteElementString("PaddingLeft", padding.Left.ToString(ci) + "pt");
                writer.WriteElementString("PaddingRight", padding.Right.ToString(ci) + "pt");
                writer.WriteElementString("PaddingTop", padding.Top.ToString(ci) + "pt");
                writer.WriteElementString("PaddingBottom", padding.Bottom.ToString(ci) + "pt");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes report-wide settings straight under the Report root: language, designer grid,
        /// interactive size, margins and page size. The report Width equals the page width, 21cm in
        /// Generate.
        /// </summary>
        private void GenerateSettingsHeader(XmlWriter writer, SizeF InteractiveSize, SizeF PageSize, Padding margin)
        {
            writer.WriteElementString("Language", "en-US");
            writer.WriteElementString("rd", "DrawGrid", nsRd, "true");
            writer.WriteElementString("rd", "gridspacing", nsRd, "0.25cm");
            writer.WriteElementString("rd", "snaptogrid", nsRd, "true");
            writer.WriteElementString("InteractiveHeight", InteractiveSize.Height.ToString(ci) + "cm");
            writer.WriteElementString("InteractiveWidth", InteractiveSize.Width.ToString(ci) + "cm");
            writer.WriteElementString("RightMargin", margin.Right.ToString(ci) + "cm");
            writer.WriteElementString("LeftMargin", margin.Left.ToString(ci) + "cm");
            writer.WriteElementString("BottomMargin", margin.Bottom.ToString(ci) + "cm");
            writer.WriteElementString("TopMargin", margin.Top.ToString(ci) + "cm");
            writer.WriteElementString("PageHeight", PageSize.Height.ToString(ci) + "cm");
            writer.WriteElementString("PageWidth", PageSize.Width.ToString(ci) + "cm");
            writer.WriteElementString("Width", PageSize.Width.ToString(ci) + "cm");
        }
    }

    /// <summary>
    /// Holds a background and a foreground colour fixed at construction. Note the argument order:
    /// background first, while GeneraTextBox writes the foreground as Color.
    /// </summary>
    public class CellColors
    {
        private Color bg = Color.Empty;
        private Color fore = Color.Empty;

        public CellColors(Color bg, Color fore)
        {
            this.bg = bg;
            this.fore = fore;
        }

        public Color BackgroundColor
        {
            get { return bg; }
        }

        public Color ForegroundColor
        {
            get { return fore; }
        }
    }

    /// <summary>
    /// Stores four edges as two points and exposes them read-only. Every Padding built in Generate
    /// has equal sides, so the unusual argument order has no effect there.
    /// </summary>
    public class Padding
    {
        /// <summary>
        /// Arguments run top, left, bottom, right, unlike the left-first order of the stored
        /// points.
        /// </summary>
        public Padding(float Top, float Left, float Bottom, float Right)
        {
            TopLeft = new PointF(Left, Top);
            BottomRight = new PointF(Right, Bottom);
        }

        /// <summary>
        /// X holds Left and Y holds Top; private setters keep the value fixed after construction.
        /// </summary>
        private PointF TopLeft
        {
            get;
            set;
        }

        private PointF BottomRight
        {
            get;
            set;
        }

        public float Top
        {
            get { return TopLeft.Y; }
        }

        public float Left
        {
            get { return TopLeft.X; }
        }

        public float Bottom
        {
            get { return BottomRight.Y; }
        }

        public float Right
        {
            get { return BottomRight.X; }
        }
    }

    /// <summary>
    /// Keeps SQL Server connection settings and holds the password only in encrypted form. Plain
    /// text appears only in the results of BuildConnectionString and DecryptPassword.
    /// </summary>
    public class SqlConnectionData
    {
        /// <summary>
        /// The key comes from this type and a fixed string, so every instance encrypts and decrypts
        /// with the same key.
        /// </summary>
        private static readonly Guid EncryptionKey = Valvabex.Generics.GuidFactory.FromString(typeof(SqlConnectionData), "Portal");

        public string ServerName
        {
            get;
            set;
        }

        public string Database
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// BuildConnectionString and DecryptPassword both pass this value to Decrypt under the
        /// shared key.
        /// </summary>
        public string EncryptedPassword
        {
            get;
            set;
        }

        /// <summary>
        /// When true, SqlClient signs in with the Windows account, and the user name and password
        /// in the string are ignored.
        /// </summary>
        public bool IntegratedSecurity
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new string on each call and decrypts the password every time, so later property
        /// changes show up in the next call.
        /// </summary>
        public string BuildConnectionString()
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                InitialCatalog = Database,
                UserID = UserName,
                Password = Valvabex.Generics.Encryption.Decrypt(EncryptedPassword, EncryptionKey),
                IntegratedSecurity = IntegratedSecurity
            }.ConnectionString;
        }

        /// <summary>
        /// Replaces any previously stored encrypted password.
        /// </summary>
        public void EncryptPassword(string unencryptedPassword)
        {
            EncryptedPassword = Valvabex.Generics.Encryption.Encrypt(unencryptedPassword, EncryptionKey);
        }

        /// <summary>
        /// Returns the same plain text that BuildConnectionString puts into the connection string.
        /// </summary>
        public string DecryptPassword()
        {
            return Valvabex.Generics.Encryption.Decrypt(EncryptedPassword, EncryptionKey);
        }
    }
}
