/*
 * Builds the key labels of a numeric keypad from the number kind and two flags, and opens the
 * keyboard dialog with them. The digits always come first, laid out as three rows of three with 0
 * last, and "Back" always comes at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Shows the numeric keypad: digits, plus the decimal separator for doubles and times, the
    /// time separator for times, the sign and the exponent when allowed.
    /// </summary>
    public class NumericKbdDialogService : KbdDialogService
    {
        public void Show(string text, string propertyName, Action<KbdDialogResult> onClosedCallback,
            NumericType numericType, bool allowsNegativeValue, bool allowsScientificNotation)
        {
            ShowKeyboard(text, propertyName, null, onClosedCallback, GetKeys(numericType, allowsNegativeValue, allowsScientificNotation), 0);
        }

        /// <summary>
        /// Example: Integer with negatives and scientific notation allowed gives the ten digits,
        /// "-" and "Back", because "E" is offered for Double only. Time gives the digits, ".", ":"
        /// and "Back", whatever the flags say.
        /// </summary>
        public static string[] GetKeys(NumericType numericType, bool allowsNegativeValue, bool allowsScientificNotation)
        {
            var keys = new List<string> { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0" };
            if (numericType == NumericType.Double || numericType == NumericType.Time)
                keys.Add(numericType == NumericType.Time ? "." : CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            if (numericType == NumericType.Time)
                keys.Add(":");
            if (allowsNegativeValue && numericType != NumericType.Time)
                keys.Add("-");
            if (allowsScientificNotation && numericType == NumericType.Double)
                keys.Add("E");
            keys.Add("Back");
            return keys.ToArray();
        }
    }
}
