/*
 * Holds the formatting of a SpreadsheetML style as four mutable option groups plus a number
 * format, and turns these into the style's child elements. WriteContent is the single place that
 * maps settings to XML. Export wraps its output in a Style element carrying the ID. Signature
 * renders it alone to a string, which the workbook compares to merge identical styles. Anything
 * WriteContent leaves out therefore plays no part in telling two styles apart.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Valvabex.Generics.Exports.Excel.Cells;

namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public class FontOptions : IFontOptions
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public bool Bold { get; set; }
        public bool Underline { get; set; }
        public bool Italic { get; set; }
        public bool Strikeout { get; set; }
        /// <summary>
        /// Color.Empty, the default, writes no Color attribute; any other colour is written without
        /// its alpha.
        /// </summary>
        public Color Color { get; set; }
    }

    public class AlignmentOptions : IAlignmentOptions
    {
        public VerticalAlignment Vertical { get; set; }
        public HorizontalAlignment Horizontal { get; set; }
        public int Indent { get; set; }
        public int Rotate { get; set; }
        public bool WrapText { get; set; }
        public bool ShrinkToFit { get; set; }
    }

    public class InteriorOptions : IInteriorOptions
    {
        public Color Color { get; set; }
        public Color PatternColor { get; set; }
        public Pattern Pattern { get; set; }
    }

    public class BorderOptions : IBorderOptions
    {
        public BorderSides Sides { get; set; }
        public int Weight { get; set; }
        public Borderline LineStyle { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// A SpreadsheetML (Excel 2003 XML) style. Styles that write the same XML share one ID in the
    /// workbook.
    /// </summary>
    public class XmlStyle : IStyle
    {
        /// <summary>
        /// WriteContent dereferences all four groups, so they must stay non-null.
        /// </summary>
        public XmlStyle()
        {
            Font = new FontOptions();
            Alignment = new AlignmentOptions();
            Interior = new InteriorOptions();
            Border = new BorderOptions();
        }

        /// <summary>
        /// Assigned by the workbook when the style is registered, and left null on a style that
        /// matched an existing one.
        /// </summary>
        public string ID { get; internal set; }
        public IFontOptions Font { get; set; }
        public IAlignmentOptions Alignment { get; set; }
        public IInteriorOptions Interior { get; set; }
        public IBorderOptions Border { get; set; }
        public DisplayFormatType DisplayFormat { get; set; }
        /// <summary>
        /// Read only when DisplayFormat is Custom; a null or empty string then writes no
        /// NumberFormat.
        /// </summary>
        public string CustomFormatString { get; set; }

        /// <summary>
        /// Rebuilding the colour from R, G and B drops alpha and any known-colour name, so ToHtml
        /// returns hex: Color.Red gives #FF0000 rather than "Red".
        /// </summary>
        private static string ToHtml(Color color) { return ColorTranslator.ToHtml(Color.FromArgb(color.R, color.G, color.B)); }

        /// <summary>The style's content (without ID), used to match identical styles.</summary>
        internal string Signature
        {
            get
            {
                // A new writer is made on every read, so changes made to the options after
                // registration show up in the next comparison.
                var sw = new System.IO.StringWriter();
                // Fragment conformance allows several top-level elements with no root. The writer
                // is disposed before the text is read, so its buffered output reaches the
                // StringWriter.
                using (var w = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                    WriteContent(w);
                return sw.ToString();
            }
        }

        internal void Export(XmlWriter writer)
        {
            // Written with no namespace argument, so the element takes the default namespace that
            // the enclosing Workbook element declared.
            writer.WriteStartElement("Style");
            writer.WriteAttributeString("ss", "ID", null, ID);
            WriteContent(writer);
            writer.WriteEndElement();
        }

        private void WriteContent(XmlWriter writer)
        {
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            // Alignment and Font are always written, even with no attributes. Borders, Interior
            // and NumberFormat are written only when set.
            writer.WriteStartElement("Alignment", ss);
            if (Alignment.Vertical != VerticalAlignment.None) writer.WriteAttributeString("Vertical", ss, Alignment.Vertical.ToString());
            if (Alignment.Horizontal != HorizontalAlignment.None) writer.WriteAttributeString("Horizontal", ss, Alignment.Horizontal.ToString());
            if (Alignment.Indent > 0) writer.WriteAttributeString("Indent", ss, Alignment.Indent.ToString(CultureInfo.InvariantCulture));
            if (Alignment.Rotate != 0) writer.WriteAttributeString("Rotate", ss, Alignment.Rotate.ToString(CultureInfo.InvariantCulture));
            if (Alignment.WrapText) writer.WriteAttributeString("WrapText", ss, "1");
            if (Alignment.ShrinkToFit) writer.WriteAttributeString("ShrinkToFit", ss, "1");
            writer.WriteEndElement();

            if (Border.Sides != BorderSides.None)
            {
                writer.WriteStartElement("Borders", ss);
                // The fixed order Top, Left, Bottom, Right gives the same XML, and so the same
                // signature, for equal flag sets. side.ToString() supplies the Position value.
                foreach (BorderSides side in new[] { BorderSides.Top, BorderSides.Left, BorderSides.Bottom, BorderSides.Right })
                {
                    if (!Border.Sides.HasFlag(side)) continue;
                    writer.WriteStartElement("Border", ss);
                    writer.WriteAttributeString("Position", ss, side.ToString());
                    writer.WriteAttributeString("LineStyle", ss, Border.LineStyle.ToString());
                    // A weight of 0 or below is written as 1, while 3 stays 3.
                    writer.WriteAttributeString("Weight", ss, System.Math.Max(1, Border.Weight).ToString(CultureInfo.InvariantCulture));
                    if (!Border.Color.IsEmpty) writer.WriteAttributeString("Color", ss, ToHtml(Border.Color));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteStartElement("Font", ss);
            if (!string.IsNullOrEmpty(Font.Name)) writer.WriteAttributeString("FontName", ss, Font.Name);
            if (Font.Size > 0) writer.WriteAttributeString("Size", ss, Font.Size.ToString(CultureInfo.InvariantCulture));
            if (Font.Bold) writer.WriteAttributeString("Bold", ss, "1");
            if (Font.Italic) writer.WriteAttributeString("Italic", ss, "1");
            // Only the Single underline style is written.
            if (Font.Underline) writer.WriteAttributeString("Underline", ss, "Single");
            if (Font.Strikeout) writer.WriteAttributeString("StrikeThrough", ss, "1");
            if (!Font.Color.IsEmpty) writer.WriteAttributeString("Color", ss, ToHtml(Font.Color));
            writer.WriteEndElement();

            // Interior depends on Color alone: a pattern or pattern colour set without a Color is
            // not written.
            if (!Interior.Color.IsEmpty)
            {
                writer.WriteStartElement("Interior", ss);
                writer.WriteAttributeString("Color", ss, ToHtml(Interior.Color));
                writer.WriteAttributeString("Pattern", ss, Interior.Pattern.ToString());
                if (!Interior.PatternColor.IsEmpty) writer.WriteAttributeString("PatternColor", ss, ToHtml(Interior.PatternColor));
                writer.WriteEndElement();
            }

            // A DisplayFormat not matched below leaves format null, so no NumberFormat element is
            // written.
            string format = null;
            switch (DisplayFormat)
            {
                // "@" is the text format. The other cases use named formats, with Time mapped to
                // "Long Time".
                case DisplayFormatType.Text: format = "@"; break;
                case DisplayFormatType.Fixed: format = "Fixed"; break;
                case DisplayFormatType.Standard: format = "Standard"; break;
                case DisplayFormatType.Percent: format = "Percent"; break;
                case DisplayFormatType.Scientific: format = "Scientific"; break;
                case DisplayFormatType.GeneralDate: format = "General Date"; break;
                case DisplayFormatType.ShortDate: format = "Short Date"; break;
                case DisplayFormatType.LongDate: format = "Long Date"; break;
                case DisplayFormatType.Time: format = "Long Time"; break;
                case DisplayFormatType.Custom: format = CustomFormatString; break;
            }
            if (!string.IsNullOrEmpty(format))
            {
                writer.WriteStartElement("NumberFormat", ss);
                writer.WriteAttributeString("Format", ss, format);
                writer.WriteEndElement();
            }
        }
    }
}
