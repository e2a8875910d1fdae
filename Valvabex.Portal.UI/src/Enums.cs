/*
 * Three enumerations with implicit values counting from zero in declaration order, so reordering
 * members changes their numbers.
 */
using Valvabex.Portal.Model;

namespace Valvabex.Portal.UI 
{
    public enum TablePart
    {
        Header,
        Details,
        Footer
    }

    public enum ReportType
    {
        Samples,
        Consumables
    }

    public enum DateInterval
    {
        Today,
        ThisWeek,
        DateRange,
        All
    }
}
