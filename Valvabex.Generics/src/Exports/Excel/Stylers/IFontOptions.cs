/*
 * Font settings for a cell style: name, size, bold, underline, italic, strikeout and color, each
 * of them settable.
 */
using System.Drawing;

namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public interface IFontOptions
    {
        string Name { get; set; }
        int Size { get; set; }
        bool Bold { get; set; }
        bool Underline { get; set; }
        bool Italic { get; set; }
        bool Strikeout { get; set; }
        Color Color { get; set; }
    }
}
