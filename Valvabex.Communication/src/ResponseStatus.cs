namespace Valvabex.Communication
{
    public enum ResponseStatus
    {
        Completed = 0,
        /// <summary>
        /// Numeric values match the status strings in replies: "-1", "0", "1" and "2".
        /// </summary>
        Aborted = -1,
        InProgress = 1,
        Rejected = 2,
        /// <summary>
        /// Used for status text that matches none of the known codes.
        /// </summary>
        Unknown = 255,
        /// <summary>
        /// Complete is a finished reply ("0"); Error the aborted one ("-1") that carries a firmware
        /// exception.
        /// </summary>
        Complete = Completed,
        Error = Aborted,
    }
}
