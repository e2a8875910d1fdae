/*
 * Reports whether all bound values are equal by comparing each neighbouring pair, returning
 * ReturnValueEquals or ReturnValueDifferent; both stay null unless set.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    public class EqualsMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Comparing neighbours is enough because equality carries along the chain. Fewer than
            // two values skip the loop and count as equal.
            for (int i = 1; i < values.Length; ++i)
            {
                var left = values[i - 1];
                var right = values[i];

                // With UseToString, values match by their text, so 5 and "5" are equal. Two nulls
                // match, while a single null differs.
                if (!UseToString)
                {
                    if (!Object.Equals(left, right))
                        return this.ReturnValueDifferent;
                }
                else if (left != null && right != null)
                {
                    if (left.ToString() != right.ToString())
                        return this.ReturnValueDifferent;
                }
                else if (left != null || right != null)
                    return this.ReturnValueDifferent;
            }

            return this.ReturnValueEquals;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }

        #endregion

        public object ReturnValueEquals { get; set; }
        public object ReturnValueDifferent { get; set; }
        public bool UseToString { get; set; }
    }
}
