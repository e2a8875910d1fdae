using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    [ValueConversion(typeof(object[]), typeof(bool))]
    public class BooleanMultiValueConverter : IMultiValueConverter
    {
        public BooleanMultiValueConverter()
        {
            ReturnValueTrue = true;
            ReturnValueFalse = false;
        }

        /// <summary>
        /// Gets or sets the value to be returned for true.
        /// </summary>
        public object ReturnValueTrue { get; set; }

        /// <summary>
        /// Gets or sets the value to be returned for false.
        /// </summary>
        public object ReturnValueFalse { get; set; }

        /// <summary>
        /// Gets or sets whether an OR operation should be used.
        /// </summary>
        public bool UseOrOperation { get; set; }

        #region IMultiValueConverter Members

        /// <summary>
        /// AND by default, OR when UseOrOperation is set; a null array or any unset input gives
        /// ReturnValueFalse.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts from the value an empty list should give: true for AND, false for OR.
            var result = UseOrOperation ? ReturnValueFalse : ReturnValueTrue;

            if (values == null)
                return ReturnValueFalse;

            foreach (var item in values)
            {
                if (item == System.Windows.DependencyProperty.UnsetValue)
                    return ReturnValueFalse;

                // calculate the result
                var itemValue = (bool)(item);
                // OR stops at the first true, AND stops at the first false.
                if (UseOrOperation)
                {
                    if (!itemValue) continue;
                    result = ReturnValueTrue;
                    break;
                }

                if (itemValue) continue;
                result = ReturnValueFalse;
                break;
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
