/*
 * Turns an item and a list, bound in that order, into the item's position. The position can be
 * counted from the end, is offset by FirstItemIndex and can be returned as text. Missing or
 * unfound inputs give ReturnValueNotFound.
 */
using System;
using System.Collections;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    public class ListIndexConverter : IMultiValueConverter
    {
        public object ReturnValueNotFound { get; set; }

        public int FirstItemIndex { get; set; }

        public bool ReverseOrder { get; set; }

        public bool ConvertToString { get; set; }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                return ReturnValueNotFound;

            var item = values[0];
            var list = values[1] as IList;
            if (item == null || list == null)
                return ReturnValueNotFound;

            var index = list.IndexOf(item);
            if (index < 0)
                return this.ReturnValueNotFound;
            // Example: an item at index 1 in a list of 5 with ReverseOrder becomes 5 - 1 - 1 = 3,
            // and FirstItemIndex 1 then makes it 4.
            if (this.ReverseOrder)
                index = list.Count - 1 - index;
            index += this.FirstItemIndex;
            if (this.ConvertToString)
                return index.ToString();
            return index;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

      
    }
}
