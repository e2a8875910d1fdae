namespace Valvabex.UI.Common
{
    using System;
    using System.Globalization;
    using System.Linq;

    public static class Tools
    {
        /// <summary>
        /// Counts the digits after the given culture's separator in the value printed in that
        /// culture; with no separator present (e.g. 5 or 1E-05) the result is 0.
        /// </summary>
        public static int GetLengthAfterDecimalPoint(this double value, CultureInfo cultureInfo)
        {
            string decimalSeparator = cultureInfo.NumberFormat.NumberDecimalSeparator;
            string strValue = value.ToString(cultureInfo);
            if (strValue.Contains(decimalSeparator))
                return strValue.Split(new string[] { decimalSeparator }, StringSplitOptions.None)[1].Length;

            return 0;
        }

        /// <summary>
        /// An empty or null part is dropped along with the separator, so ("", "b", ";") gives "b",
        /// not ";b".
        /// </summary>
        public static string Concatenate(string firstString, string secondString, string separator)
        {
            if (string.IsNullOrEmpty(firstString))
                return secondString;
            if (string.IsNullOrEmpty(secondString))
                return firstString;
            return firstString + separator + secondString;
        }

        public static string Quote(string text, string before = "'", string after = "'")
        {
            return before + text + after;
        }
    }
}
