/*
 * Gathers a cell's font, alignment, interior and border options into one style, together with a
 * display format and a custom format string.
 */
using Valvabex.Generics.Exports.Excel.Cells;

namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public interface IStyle
    {
        IFontOptions Font { get; set; }
        IAlignmentOptions Alignment { get; set; }
        IInteriorOptions Interior { get; set; }
        IBorderOptions Border { get; set; }
        DisplayFormatType DisplayFormat { get; set; }
        string CustomFormatString { get; set; }
    }
}
