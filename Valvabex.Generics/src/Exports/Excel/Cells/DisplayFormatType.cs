/*
 * Display formats for Excel cell values; IStyle holds one beside its CustomFormatString property.
 */
namespace Valvabex.Generics.Exports.Excel.Cells
{
    public enum DisplayFormatType
    {
        None,
        Text,
        Fixed,
        Standard,
        Percent,
        Scientific,
        GeneralDate,
        ShortDate,
        LongDate,
        Time,
        Custom
    }
}
