/*
 * Describes one worksheet column and writes it as a Column XML element. The style is kept as an ID
 * registered in the parent workbook, so the Style setter adds the style and the getter looks it up
 * on each get.
 */
using System;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Exports.Excel
{
    public class Column
    {
        private ExcelXmlWorkbook m_ParentBook;
        private String m_StyleID;
        public Double Width { get; set; }
        public Boolean Hidden { get; set; }
        public Stylers.XmlStyle Style
        {
            get { return m_ParentBook.GetStyleByID(m_StyleID); }
            set { m_StyleID = m_ParentBook.AddStyle(value); }
        }
        internal Column(Worksheet parent)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            m_ParentBook = parent.ParentBook;
        }
        internal void Export(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Column");
            if (Width > 0)
                writer.WriteAttributeString("ss", "Width", null, Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (Hidden) {
                writer.WriteAttributeString("ss", "Hidden", null, "1");
                writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
            }
            if (!Strings.IsNullOrEmpty(Style.ID) && Style.ID != "Default")
                writer.WriteAttributeString("ss", "StyleID", null, Style.ID);
            writer.WriteEndElement();
        }
    }
}
