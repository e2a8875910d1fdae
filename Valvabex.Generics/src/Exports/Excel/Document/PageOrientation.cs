/*
 * Page orientation for an Excel document, with None as zero.
 */
namespace Valvabex.Generics.Exports.Excel.Document
{
    public enum PageOrientation
    {
        None = 0,
        Landscape,
        Portrait
    }
}
