/*
 * Builds a SpreadsheetML workbook in memory and writes it out as one XML document. A workbook
 * keeps its worksheets and a shared style list. Worksheets keep columns and rows, and rows keep
 * cells. Each row and cell carries its own XmlStyle through the Styled base. Export runs in two
 * passes. First every row and cell registers its style, and the workbook folds styles with
 * identical content into one ID. Then the Styles section and every sheet are written, and rows and
 * cells refer to their style by that ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Valvabex.Generics.Exports.Excel.Cells;
using Valvabex.Generics.Exports.Excel.Stylers;

namespace Valvabex.Generics.Exports.Excel
{
    /// <summary>
    /// A workbook written as SpreadsheetML (the Excel 2003 XML format).
    /// </summary>
    public class ExcelXmlWorkbook
    {
        /// <summary>
        /// Namespace URI of the workbook, sheet, row, cell and style elements, and the one the ss
        /// prefix is bound to.
        /// </summary>
        internal const string SS = "urn:schemas-microsoft-com:office:spreadsheet";
        private readonly List<Worksheet> m_Sheets = new List<Worksheet>();
        private readonly List<XmlStyle> m_Styles = new List<XmlStyle>();

        public ExcelXmlWorkbook()
        {
            // The first style registered gets s20 and is then renamed Default. A row or cell whose
            // style is left untouched has the same content, so AddStyle hands it Default, and
            // WriteStyle then omits the attribute.
            AddStyle(new XmlStyle());
            m_Styles[0].ID = "Default";
        }

        public int SheetCount { get { return m_Sheets.Count; } }

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(this) { Name = name };
            m_Sheets.Add(sheet);
            return sheet;
        }

        public void DeleteSheet(Worksheet sheet)
        {
            m_Sheets.Remove(sheet);
        }

        /// <summary>Returns the sheet of that name, adding it when the workbook has none.</summary>
        public Worksheet GetSheetByName(string name)
        {
            // Names are compared with ordinal, case-sensitive equality; when two sheets share a
            // name, the first one added is returned.
            return m_Sheets.FirstOrDefault(s => s.Name == name) ?? Add(name);
        }

        /// <summary>Registers a style and returns its ID; an identical style already held is reused.</summary>
        public string AddStyle(XmlStyle style)
        {
            if (style == null) return "Default";
            var signature = style.Signature;
            // Signature leaves out the ID, so a new style with equal settings matches a held one
            // even though it has no ID yet.
            var known = m_Styles.FirstOrDefault(s => s.Signature == signature);
            if (known != null) return known.ID;
            // IDs are the list size plus 20: with Default at index 0, the next distinct styles
            // become s21, then s22. A style that matched keeps its own ID null.
            style.ID = "s" + (m_Styles.Count + 20).ToString(CultureInfo.InvariantCulture);
            m_Styles.Add(style);
            return style.ID;
        }

        public XmlStyle GetStyleByID(string id)
        {
            // An unknown or null ID yields the Default style rather than null.
            return m_Styles.FirstOrDefault(s => s.ID == id) ?? m_Styles[0];
        }

        public void Export(string path)
        {
            using (var stream = File.Create(path))
                Export(stream);
        }

        public void Export(Stream stream)
        {
            // Cell and row styles are registered first so that the Styles section lists them all.
            foreach (var sheet in m_Sheets) sheet.RegisterStyles();
            // UTF8Encoding(false) writes no byte order mark. CloseOutput is left at its default,
            // so disposing the writer flushes it but leaves the caller's stream open.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", SS);
                writer.WriteAttributeString("xmlns", "ss", null, SS);
                writer.WriteStartElement("Styles", SS);
                // Styles come before any sheet, so every StyleID a row or cell refers to is
                // already declared above it.
                foreach (var style in m_Styles) style.Export(writer);
                writer.WriteEndElement();
                foreach (var sheet in m_Sheets) sheet.Export(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }

    /// <summary>Something holding its own style: a row or a cell.</summary>
    public abstract class Styled
    {
        /// <summary>
        /// Each row and cell starts with its own blank style; the option properties below hand out
        /// that style's parts for editing in place.
        /// </summary>
        private XmlStyle m_Style = new XmlStyle();
        /// <summary>
        /// Set by RegisterStyle at each Export and read by WriteStyle; it stays null until the
        /// first Export.
        /// </summary>
        internal string StyleID;
        public IInteriorOptions Interior { get { return m_Style.Interior; } }
        public IFontOptions Font { get { return m_Style.Font; } }
        public IAlignmentOptions Alignment { get { return m_Style.Alignment; } }
        public IBorderOptions Border { get { return m_Style.Border; } }
        public DisplayFormatType DisplayFormat { get { return m_Style.DisplayFormat; } set { m_Style.DisplayFormat = value; } }
        internal void RegisterStyle(ExcelXmlWorkbook book) { StyleID = book.AddStyle(m_Style); }
        internal void WriteStyle(XmlWriter writer)
        {
            // Elements that are unregistered or use Default write no StyleID, so the spreadsheet
            // applies its default style.
            if (!string.IsNullOrEmpty(StyleID) && StyleID != "Default")
                writer.WriteAttributeString("ss", "StyleID", null, StyleID);
        }
    }

    public class Worksheet
    {
        private readonly List<Row> m_Rows = new List<Row>();
        private readonly List<Column> m_Columns = new List<Column>();

        /// <summary>
        /// Sheets come from the workbook's Add, so ParentBook is the workbook whose style list
        /// their rows register with.
        /// </summary>
        internal Worksheet(ExcelXmlWorkbook parent) { ParentBook = parent; }

        public ExcelXmlWorkbook ParentBook { get; private set; }
        public string Name { get; set; }
        public int RowCount { get { return m_Rows.Count; } }

        public Row AddRow()
        {
            var row = new Row();
            m_Rows.Add(row);
            return row;
        }

        public Column AddColumn()
        {
            var column = new Column(this);
            m_Columns.Add(column);
            return column;
        }

        internal void RegisterStyles()
        {
            foreach (var row in m_Rows) row.RegisterStyles(ParentBook);
        }

        internal void Export(XmlWriter writer)
        {
            writer.WriteStartElement("Worksheet", ExcelXmlWorkbook.SS);
            writer.WriteAttributeString("ss", "Name", null, Name);
            writer.WriteStartElement("Table", ExcelXmlWorkbook.SS);
            foreach (var column in m_Columns) column.Export(writer);
            foreach (var row in m_Rows) row.Export(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    public class Row : Styled
    {
        private readonly List<Cell> m_Cells = new List<Cell>();

        /// <summary>Row height in points; 0 leaves it to the spreadsheet.</summary>
        public double Height { get; set; }

        public Cell AddCell()
        {
            var cell = new Cell();
            m_Cells.Add(cell);
            return cell;
        }

        internal void RegisterStyles(ExcelXmlWorkbook book)
        {
            RegisterStyle(book);
            foreach (var cell in m_Cells) cell.RegisterStyle(book);
        }

        internal void Export(XmlWriter writer)
        {
            writer.WriteStartElement("Row", ExcelXmlWorkbook.SS);
            // A height of 0 or below writes neither attribute. A positive height also sets
            // AutoFitHeight to 0, so the given height is kept: Height 18.5 writes
            // ss:Height="18.5".
            if (Height > 0)
            {
                writer.WriteAttributeString("ss", "AutoFitHeight", null, "0");
                writer.WriteAttributeString("ss", "Height", null, Height.ToString(CultureInfo.InvariantCulture));
            }
            WriteStyle(writer);
            foreach (var cell in m_Cells) cell.Export(writer);
            writer.WriteEndElement();
        }
    }

    public class Cell : Styled
    {
        public object Value { get; set; }

        public ContentType ContentType
        {
            get
            {
                if (Value == null) return ContentType.None;
                // The order matters. char and enums are IConvertible and would otherwise be typed
                // as numbers, and bool and DateTime are IConvertible too, so all of these are
                // tested before the Number case.
                if (Value is string || Value is char || Value is Enum) return ContentType.String;
                if (Value is bool) return ContentType.Boolean;
                if (Value is DateTime) return ContentType.DateTime;
                if (Value is IConvertible) return ContentType.Number;
                // Values that are not IConvertible, such as a Guid or TimeSpan, fall back to their
                // ToString text.
                return ContentType.String;
            }
        }

        internal void Export(XmlWriter writer)
        {
            writer.WriteStartElement("Cell", ExcelXmlWorkbook.SS);
            WriteStyle(writer);
            // A null value writes an empty Cell element that carries only its style.
            if (Value != null)
            {
                writer.WriteStartElement("Data", ExcelXmlWorkbook.SS);
                switch (ContentType)
                {
                    case ContentType.Boolean:
                        writer.WriteAttributeString("ss", "Type", null, "Boolean");
                        writer.WriteString((bool)Value ? "1" : "0");
                        break;
                    case ContentType.DateTime:
                        writer.WriteAttributeString("ss", "Type", null, "DateTime");
                        // The invariant culture keeps digits and separators fixed whatever the
                        // thread culture. DateTime.Kind is not looked at, so the value is written
                        // as stored.
                        writer.WriteString(((DateTime)Value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
                        break;
                    case ContentType.Number:
                        writer.WriteAttributeString("ss", "Type", null, "Number");
                        // Every number goes through double. "R" gives text that reads back to the
                        // same double, so 0.1m is written as 0.1.
                        writer.WriteString(Convert.ToDouble(Value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                        break;
                    default:
                        writer.WriteAttributeString("ss", "Type", null, "String");
                        // Enums write their member name, and a char writes its single character.
                        writer.WriteString(Value.ToString());
                        break;
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
