/*
 * Cell fill settings: background color, fill pattern and the pattern's own color.
 */
using System.Drawing;

namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public interface IInteriorOptions
    {
        Color Color { get; set; }
        Color PatternColor { get; set; }
        Pattern Pattern { get; set; }
    }
}
