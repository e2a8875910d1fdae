/*
 * Static helpers that turn paging and date-range inputs into SQL Server-friendly values.
 */
using Valvabex.Portal.Model;

using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Valvabex.Portal.Repository
{
    public static class SqlHelper
    {
        /// <summary>
        /// Returns an empty string for zero or negative counts, meaning no row limit; 50 gives
        /// "TOP(50)".
        /// </summary>
        public static string BuildTopClause(int maxRows)
        {
            string topClause = "";
            if (maxRows > 0)
            {
                topClause = $"TOP({maxRows})";
            }
            return topClause;
        }

        /// <summary>
        /// DateTime.MinValue lies below the earliest date SqlDateTime can hold, so it maps to
        /// SqlDateTime.MinValue. Any other value keeps only its date, so a time of 17:30 becomes
        /// midnight of the same day.
        /// </summary>
        public static SqlDateTime ToStartDate(DateTime startDate)
        {
            if (startDate == DateTime.MinValue)
            {
                return SqlDateTime.MinValue;
            }
            return new SqlDateTime(startDate.Year, startDate.Month, startDate.Day);
        }

        /// <summary>
        /// Maps DateTime.MaxValue to SqlDateTime.MaxValue. Other values are cut to midnight of
        /// their own day, so a time later that same day falls after this bound.
        /// </summary>
        public static SqlDateTime ToEndDate(DateTime endDate)
        {
            if (endDate == DateTime.MaxValue)
            {
                return SqlDateTime.MaxValue;
            }
            return new SqlDateTime(endDate.Year, endDate.Month, endDate.Day);
        }
    }
}
