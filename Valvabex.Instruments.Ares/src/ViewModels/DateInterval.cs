namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// Specifies the date interval to filter reports.
    /// </summary>
    public enum DateInterval
    {
        /// <summary>
        /// Only output reports for today.
        /// </summary>
        Today,

        /// <summary>
        /// Only output reports for the last week.
        /// </summary>
        LastWeek,

        /// <summary>
        /// Only output reports for the last month.
        /// </summary>
        LastMonth,

        /// <summary>
        /// Only output reports for the last three months.
        /// </summary>
        LastThreeMonths,

        /// <summary>
        /// Only output reports for the last two quarters.
        /// </summary>
        LastSixMonths,

        /// <summary>
        /// Only output reports for the last year.
        /// </summary>
        LastYear,

        /// <summary>
        /// Output all reports.
        /// </summary>
        All
    }
}
