using System;
using System.Globalization;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Rounds a double value to the number of digits given as parameter, or floors it without parameter
    /// </summary>
    public class RoundConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// With a parameter, rounds to that many digits using Math.Round's default banker's
        /// rounding, so 2.5 gives 2; without one it floors, so 2.7 gives 2.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                if (parameter != null)
                {
                    int roundParam = 0;
                    // A parameter that is not an integer makes int.Parse throw.
                    roundParam = int.Parse(parameter.ToString());
                    return Math.Round((double) value, roundParam);
                }
                return Math.Floor((double) value);
            }
            // Values that are not double pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
