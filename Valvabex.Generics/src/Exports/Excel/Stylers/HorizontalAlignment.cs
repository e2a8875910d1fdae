/*
 * Horizontal alignment of Excel cell content, with None as zero.
 */
namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public enum HorizontalAlignment
    {
        None = 0,
        Left,
        Center,
        Right,
        Fill,
        Justify,
        Distributed
    }
}
