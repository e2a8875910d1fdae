// Stand-in for ComponentPro.Pdf.Tables (simple data-bound tables of the PDF library the Ares PDF exporter calls).
// Only the members AresCSC48.Common AresPdfExporter calls; cells are laid out in rows and drawn through PdfSharpCore.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using ComponentPro.Pdf.Fonts;
using ComponentPro.Pdf.Graphics;

namespace ComponentPro.Pdf.Tables
{
    public enum PdfBorderOverlapStyle { Overlap, Inside }

    public class PdfCellStyle
    {
        public PdfCellStyle() { }
        public PdfCellStyle(PdfTrueTypeFont font, PdfBrush fontBrush, PdfPen borderPen) { Font = font; TextBrush = fontBrush; BorderPen = borderPen; }
        public PdfTrueTypeFont Font { get; set; }
        public PdfBrush TextBrush { get; set; } = PdfBrushes.Black;
        public PdfPen BorderPen { get; set; }
        public PdfBrush BackgroundBrush { get; set; }
    }

    public class PdfSimpleTableStyle
    {
        public PdfCellStyle DefaultStyle { get; } = new PdfCellStyle();
        public PdfCellStyle HeaderStyle { get; set; }
        public PdfBorderOverlapStyle BorderOverlapStyle { get; set; }
        public PdfPen BorderPen { get; set; }
        public float CellPadding { get; set; }
        public bool ShowHeader { get; set; }
    }

    public class PdfColumn
    {
        /// <summary>Relative width: a column's share of the table width is its Width over the sum of all widths (10 each by default).</summary>
        public float Width { get; set; }
    }

    public class PdfColumnCollection
    {
        readonly PdfSimpleTable table;
        internal PdfColumnCollection(PdfSimpleTable table) { this.table = table; }
        internal List<PdfColumn> List = new List<PdfColumn>();
        public PdfColumn this[int index] { get { table.Bind(); return List[index]; } }
        public int Count { get { table.Bind(); return List.Count; } }
    }

    public class PdfRowCollection
    {
        readonly PdfSimpleTable table;
        internal PdfRowCollection(PdfSimpleTable table) { this.table = table; }
        public int Count { get { table.Bind(); return table.Data == null ? 0 : table.Data.Rows.Count; } }
    }

    public class BeforeCellLayoutEventArgs : EventArgs
    {
        public int RowIndex { get; internal set; }
        public int CellIndex { get; internal set; }
        public string Value { get; internal set; }
        public RectangleF Bounds { get; internal set; }
    }

    public delegate void BeforeCellLayoutEventHandler(object sender, BeforeCellLayoutEventArgs args);

    public class PdfSimpleTableLayoutResult
    {
        public PdfPage Page { get; internal set; }
        public RectangleF Bounds { get; internal set; }
    }

    public class PdfSimpleTable
    {
        object dataSource;
        internal DataTable Data;

        public PdfSimpleTable()
        {
            Columns = new PdfColumnCollection(this);
            Rows = new PdfRowCollection(this);
        }

        public object DataSource { get { return dataSource; } set { dataSource = value; Data = null; Columns.List.Clear(); Bind(); } }

        public PdfSimpleTableStyle Style { get; } = new PdfSimpleTableStyle();

        public PdfColumnCollection Columns { get; }

        public PdfRowCollection Rows { get; }

        public event BeforeCellLayoutEventHandler BeforeCellLayout;

        internal void Bind()
        {
            if (Data != null || dataSource == null) return;
            Data = dataSource as DataTable ?? (dataSource as DataSet)?.Tables[0];
            if (Data == null) throw new NotSupportedException("DataSource must be a DataTable");
            foreach (DataColumn c in Data.Columns) Columns.List.Add(new PdfColumn { Width = 10 });
        }

        /// <summary>Draws into the rectangle on one page; rows below it are cut off.</summary>
        public PdfSimpleTableLayoutResult Draw(PdfGraphics graphics, RectangleF bounds)
        {
            return Layout(graphics, bounds.X, bounds.Y, bounds.Width, bounds.Bottom, false);
        }

        /// <summary>Draws from the point across the page's width and goes on onto new pages of the document as needed.</summary>
        public PdfSimpleTableLayoutResult Draw(PdfPage page, PointF location)
        {
            return Layout(page.Graphics, location.X, location.Y, page.Graphics.ClientSize.Width - location.X, page.Graphics.ClientSize.Height, true);
        }

        PdfSimpleTableLayoutResult Layout(PdfGraphics g, float x, float y, float width, float bottom, bool paginate)
        {
            Bind();
            float top = y;
            float pad = Style.CellPadding;
            float total = Columns.List.Sum(c => c.Width);
            var widths = Columns.List.Select(c => width * c.Width / total).ToArray();
            if (Style.ShowHeader)
            {
                var header = Style.HeaderStyle ?? Style.DefaultStyle;
                var names = Data.Columns.Cast<DataColumn>().Select(c => c.Caption).ToArray();
                y = DrawRow(g, header, names, -1, x, y, widths, pad, false);
            }
            for (int r = 0; r < Data.Rows.Count; r++)
            {
                var values = Data.Rows[r].ItemArray.Select(v => v == null || v == DBNull.Value ? "" : v.ToString()).ToArray();
                float height = RowHeight(Style.DefaultStyle, pad);
                if (y + height > bottom)
                {
                    if (!paginate) break;
                    var doc = g.Page.Document;
                    g = doc.Pages.Add().Graphics;
                    y = top = 0;
                    bottom = g.ClientSize.Height;
                }
                y = DrawRow(g, Style.DefaultStyle, values, r, x, y, widths, pad, true);
            }
            return new PdfSimpleTableLayoutResult { Page = g.Page, Bounds = new RectangleF(x, top, width, y - top) };
        }

        float RowHeight(PdfCellStyle style, float pad)
        {
            return (style.Font ?? Style.DefaultStyle.Font).Height + 2 * pad;
        }

        float DrawRow(PdfGraphics g, PdfCellStyle style, string[] values, int row, float x, float y, float[] widths, float pad, bool raise)
        {
            float height = RowHeight(style, pad);
            for (int c = 0; c < widths.Length; c++)
            {
                var cell = new RectangleF(x, y, widths[c], height);
                if (raise) BeforeCellLayout?.Invoke(this, new BeforeCellLayoutEventArgs { RowIndex = row, CellIndex = c, Value = values[c], Bounds = cell });
                var font = style.Font ?? Style.DefaultStyle.Font;
                g.DrawRectangle(style.BorderPen ?? Style.BorderPen, style.BackgroundBrush, cell);
                var text = values[c];
                while (text.Length > 0 && font.Width(text) > widths[c] - 2 * pad) text = text.Substring(0, text.Length - 1);
                g.DrawString(text, font, style.TextBrush ?? PdfBrushes.Black, new PointF(x + pad, y + pad));
                x += widths[c];
            }
            return y + height;
        }
    }
}
