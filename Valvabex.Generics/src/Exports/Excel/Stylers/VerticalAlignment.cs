/*
 * Vertical alignment of Excel cell content, with None as zero.
 */
namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public enum VerticalAlignment
    {
        None = 0,
        Top,
        Center,
        Bottom,
        Justify,
        Distributed
    }
}
