/*
 * Splits a value's text into a string array at any character of Separator, keeping empty pieces.
 * Converting back splits at the whole Separator string, drops empty pieces and returns a List of
 * strings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    public class StringToIEnumerableConverter : IValueConverter
    {
        public string Separator { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return value;
            return value.ToString().Split(this.Separator.ToCharArray());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((string) value).Split(new string[] { this.Separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
