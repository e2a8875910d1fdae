/*
 * Border settings for a cell style: which sides, weight, line style and color.
 */
using System.Drawing;

namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public interface IBorderOptions
    {
        BorderSides Sides { get; set; }
        int Weight { get; set; }
        Borderline LineStyle { get; set; }
        Color Color { get; set; }
    }
}
