/*
 * Alignment settings for a cell style: vertical and horizontal placement, indent, rotation, text
 * wrapping and shrink-to-fit.
 */
namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public interface IAlignmentOptions
    {
        VerticalAlignment Vertical { get; set; }
        HorizontalAlignment Horizontal { get; set; }
        int Indent { get; set; }
        int Rotate { get; set; }
        bool WrapText { get; set; }
        bool ShrinkToFit { get; set; }
    }
}
