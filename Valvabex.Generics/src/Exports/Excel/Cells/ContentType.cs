/*
 * Kinds of content an Excel cell can hold, with None as zero.
 */
namespace Valvabex.Generics.Exports.Excel.Cells
{
    public enum ContentType
    {
        None = 0,
        String,
        Number,
        DateTime,
        Boolean,
        Formula,
        UnresolvedValue
    }
}
