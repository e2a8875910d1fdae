// Stand-in for ComponentPro.Pdf (the PDF library the Ares PDF exporter calls; no registry serves it).
// Only the members AresCSC48.Common AresPdfExporter calls; the drawing is handed on to PdfSharpCore.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharpCore.Drawing;
using ComponentPro.Pdf.Graphics;
using ComponentPro.Pdf.Fonts;

namespace ComponentPro.Pdf
{
    public enum PdfPageOrientation { Portrait, Landscape }

    public class PdfPageSettings
    {
        public PdfPageOrientation Orientation { get; set; }
    }

    public class PdfDocument
    {
        internal readonly PdfSharpCore.Pdf.PdfDocument Inner = new PdfSharpCore.Pdf.PdfDocument();

        public PdfDocument() { Pages = new PdfPageCollection(this); }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();

        public PdfPageCollection Pages { get; }

        public void Save(Stream stream)
        {
            foreach (var page in Pages.List) page.Graphics.Inner.Dispose();
            Inner.Save(stream, false);
        }

        public void Close() { Inner.Close(); }
    }

    public class PdfPageCollection
    {
        readonly PdfDocument document;
        internal readonly List<PdfPage> List = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document) { this.document = document; }

        public int Count => List.Count;

        public PdfPage Add()
        {
            var inner = document.Inner.AddPage();
            inner.Size = PdfSharpCore.PageSize.A4;
            inner.Orientation = document.PageSettings.Orientation == PdfPageOrientation.Landscape ? PdfSharpCore.PageOrientation.Landscape : PdfSharpCore.PageOrientation.Portrait;
            var page = new PdfPage(document, inner);
            List.Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        /// <summary>Page margin on every side, in points.</summary>
        internal const float Margin = 40;

        internal PdfPage(PdfDocument document, PdfSharpCore.Pdf.PdfPage inner)
        {
            Document = document;
            Graphics = new PdfGraphics(this, XGraphics.FromPdfPage(inner), new SizeF((float)inner.Width.Point - 2 * Margin, (float)inner.Height.Point - 2 * Margin));
        }

        internal PdfDocument Document { get; }

        public PdfGraphics Graphics { get; }

        public SizeF GetClientSize() { return Graphics.ClientSize; }
    }
}

namespace ComponentPro.Pdf.Graphics
{
    public struct PdfColor
    {
        public PdfColor(byte red, byte green, byte blue) { R = red; G = green; B = blue; A = 255; }
        internal PdfColor(byte alpha, byte red, byte green, byte blue) { A = alpha; R = red; G = green; B = blue; }
        internal byte A, R, G, B;
        internal XColor ToX() { return XColor.FromArgb(A, R, G, B); }
    }

    public abstract class PdfBrush
    {
        internal abstract PdfColor Color { get; }
    }

    public class PdfSolidBrush : PdfBrush
    {
        readonly PdfColor color;
        public PdfSolidBrush(PdfColor color) { this.color = color; }
        internal override PdfColor Color => color;
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfSolidBrush(new PdfColor(0, 0, 0));
        public static PdfBrush Transparent { get; } = new PdfSolidBrush(new PdfColor(0, 255, 255, 255));
    }

    public class PdfPen
    {
        public PdfPen(PdfColor color, float width) { Color = color; Width = width; }
        public PdfPen(PdfBrush brush, float width) : this(brush.Color, width) { }
        internal PdfColor Color { get; }
        public float Width { get; }
        internal XPen ToX() { return new XPen(Color.ToX(), Width); }
    }

    public class PdfGraphics
    {
        internal PdfGraphics(PdfPage page, XGraphics inner, SizeF clientSize) { Page = page; Inner = inner; ClientSize = clientSize; }

        internal PdfPage Page { get; }
        internal XGraphics Inner { get; }

        public SizeF ClientSize { get; }

        public void DrawString(string s, PdfTrueTypeFont font, PdfBrush brush, PointF point)
        {
            if (brush.Color.A == 0 || string.IsNullOrEmpty(s)) return;
            float y = point.Y;
            foreach (var line in s.Replace("\r\n", "\n").Split('\n'))
            {
                Inner.DrawString(line, font.XFont, new XSolidBrush(brush.Color.ToX()), PdfPage.Margin + point.X, PdfPage.Margin + y, XStringFormats.TopLeft);
                y += font.Height;
            }
        }

        /// <summary>Draws the text wrapped at word boundaries to the rectangle's width, from its top left corner.</summary>
        public void DrawString(string s, PdfTrueTypeFont font, PdfBrush brush, RectangleF layoutRectangle)
        {
            DrawString(font.Wrap(s, layoutRectangle.Width), font, brush, layoutRectangle.Location);
        }

        public void DrawLine(PdfPen pen, PointF from, PointF to)
        {
            if (pen.Color.A == 0) return;
            Inner.DrawLine(pen.ToX(), PdfPage.Margin + from.X, PdfPage.Margin + from.Y, PdfPage.Margin + to.X, PdfPage.Margin + to.Y);
        }

        internal void DrawRectangle(PdfPen pen, PdfBrush brush, RectangleF r)
        {
            var rect = new XRect(PdfPage.Margin + r.X, PdfPage.Margin + r.Y, r.Width, r.Height);
            if (brush != null && brush.Color.A != 0) Inner.DrawRectangle(new XSolidBrush(brush.Color.ToX()), rect);
            if (pen != null && pen.Color.A != 0) Inner.DrawRectangle(pen.ToX(), rect);
        }
    }
}

namespace ComponentPro.Pdf.Fonts
{
    public class PdfTrueTypeFont
    {
        XFont xfont;
        readonly string family;
        readonly float size;
        readonly XFontStyle style;
        readonly bool unicode;

        public PdfTrueTypeFont(Font font, bool unicode)
        {
            family = font.OriginalFontName ?? font.Name;
            size = font.Size;
            style = (font.Bold ? XFontStyle.Bold : XFontStyle.Regular) | (font.Italic ? XFontStyle.Italic : XFontStyle.Regular);
            this.unicode = unicode;
        }

        /// <summary>Created on first use; a family not installed is drawn with the resolver's fallback face.</summary>
        internal XFont XFont => xfont ?? (xfont = new XFont(family, size, style, new XPdfFontOptions(unicode ? PdfSharpCore.Pdf.PdfFontEncoding.Unicode : PdfSharpCore.Pdf.PdfFontEncoding.WinAnsi)));

        internal float Height => (float)XFont.GetHeight();

        internal float Width(string s)
        {
            using (var g = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards))
                return (float)g.MeasureString(s ?? "", XFont).Width;
        }

        /// <summary>Size of the text wrapped at word boundaries to the given width.</summary>
        public SizeF MeasureString(string text, float width)
        {
            return new SizeF(width, Wrap(text, width).Split('\n').Length * Height);
        }

        /// <summary>The text with a line break wherever a line would pass the given width (between words).</summary>
        internal string Wrap(string text, float width)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(candidate) > width) { lines.Add(line); line = word; }
                    else line = candidate;
                }
                lines.Add(line);
            }
            return string.Join("\n", lines);
        }
    }
}
