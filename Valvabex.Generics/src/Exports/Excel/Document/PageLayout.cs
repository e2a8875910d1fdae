/*
 * Page centering choices for an Excel document: horizontal, vertical or both.
 */
namespace Valvabex.Generics.Exports.Excel.Document
{
    public enum PageLayout
    {
        None = 0,
        CenterHorizontal,
        CenterVertical,
        CenterVerticalAndHorizontal
    }
}
