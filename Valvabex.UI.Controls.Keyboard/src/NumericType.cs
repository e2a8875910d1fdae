namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Kind of number a numeric keypad edits; it decides which keys the pad offers.
    /// </summary>
    public enum NumericType
    {
        Integer,
        Double,
        Time
    }
}
