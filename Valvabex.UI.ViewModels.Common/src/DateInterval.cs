/*
 * Lists the preset date ranges a view can offer, from today to all.
 */
using Valvabex.ClientCore;
using Valvabex.Protocols;

namespace Valvabex.UI.ViewModels.Common
{
    public enum DateInterval
    {
        Today,
        LastWeek,
        LastMonth,
        LastThreeMonths,
        LastSixMonths,
        LastYear,
        All
    }
}
