/*
 * Provides a DateTime extension that drops sub-second precision and keeps the date's Kind.
 */
namespace Valvabex.Portal.Model
{
    using System;

    public static class Extensions
    {
        public static DateTime TruncateMs(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Kind);
        }
    }
}
