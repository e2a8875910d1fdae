/*
 * Shows an arbitrary object as the TextBlock's Text and rebuilds that text whenever Value or
 * StringFormat changes. Both static change callbacks route into the instance OnValueChanged, which
 * hands doubles to ValueToString and uses plain ToString for everything else. For doubles, a
 * "CUSTOM-L<n>" format fits the number into at most n counted symbols by trying general formats of
 * falling precision, then scientific notation; any other format string goes straight to
 * double.ToString.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// A <see cref="TextBlock"/> that formats its <see cref="ValueTextBlock.Value"/> into its 
    /// <see cref="TextBlock.Text"/> property
    /// </summary>
    public class ValueTextBlock : TextBlock
    {
        /// <summary>
        /// Identifies the <see cref="ValueProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                               DependencyProperty.Register("Value", typeof(object),
                                        typeof(ValueTextBlock), new PropertyMetadata(OnValueChanged));
        /// <summary>
        /// Identifies the <see cref="StringFormatProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(ValueTextBlock),
                 new PropertyMetadata(OnStringFormatChanged));

        /// <summary>
        /// Identifies the <see cref="FormatProvider"/> dependency property
        /// </summary>
        public static readonly DependencyProperty FormatProviderProperty =
            DependencyProperty.Register("FormatProvider", typeof(IFormatProvider), typeof(ValueTextBlock),
                new PropertyMetadata());

        /// <summary>
        /// Read once per instance from the current UI culture, not from FormatProvider, so symbol
        /// counting only skips the separator that culture uses.
        /// </summary>
        private char _decimalSeparatorChar = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator.First();

        private static void OnValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var vtb = target as ValueTextBlock;
            vtb.OnValueChanged(e.OldValue);
        }

        protected virtual void OnValueChanged(object oldValue)
        {
            // A null Value clears the text rather than leaving the previous rendering in place.
            if (Value == null)
            {
                Text = string.Empty;
            }
            else if (Value is double)
            {
                double newDouble = (double)Value;
                // Only doubles honour StringFormat and FormatProvider; other types are shown with
                // their own ToString.
                Text = ValueToString(Value, StringFormat, FormatProvider);
            }
            else
            {
                Text = Value.ToString();
            }
        }

        protected virtual string ValueToString(object value, string stringFormat, IFormatProvider formatProvider)
        {
            if (value is double)
            {
                double newDouble = (double)Value;
                // Example with a '.' separator: 0.000123456789 under "CUSTOM-L5" gives G5
                // "0.00012346" (9 symbols), G4 (8) and G3 "0.000123" (7), none of which fit, so
                // the scientific branch returns "1.2E-04" with 5 symbols.
                if (!string.IsNullOrEmpty(stringFormat) && stringFormat.StartsWith("CUSTOM-L"))
                {
                    //Parse Limit length
                    int remaining;
                    // The prefix is stripped and the rest must be an integer, so "CUSTOM-L6"
                    // yields 6, while "CUSTOM-Lx" throws.
                    if (!int.TryParse(stringFormat.Replace("CUSTOM-L", ""), out remaining))
                    {
                        throw new FormatException("'" + stringFormat + "' format is not valid. Use CUSTOM-L6 for example");
                    }

                    //GeneralFormat
                    for (int i = remaining; i >= 3; i--)
                    {
                        // Precision counts down from the budget to 3; a budget below 3 skips the
                        // loop and goes directly to scientific notation.
                        string generalFormatWithDecimals = "G" + i;
                        string formattedOutput = newDouble.ToString(generalFormatWithDecimals, formatProvider);

                        if (GetSymbolsLength(formattedOutput) <= remaining)
                        {
                            return formattedOutput;
                        }
                    }

                    //Scientific format
                    String scientificNotationFormat;
                    // Larger budgets keep more fractional digits; budgets of 4 or less also shrink
                    // the exponent to a single digit.
                    if (remaining > 6)
                    {
                        scientificNotationFormat = "0.###E+00";
                    } else if (remaining == 6)
                    {
                        scientificNotationFormat = "0.##E+00";
                    } else if (remaining == 5)
                    {
                        scientificNotationFormat = "0.#E+00";
                    } else
                    {
                        scientificNotationFormat = "0.#E+0";
                    }

                    return newDouble.ToString(scientificNotationFormat, formatProvider);
                } else
                {
                    // Formats without the custom prefix, including null or empty, are passed
                    // unchanged to double.ToString.
                    return newDouble.ToString(stringFormat, formatProvider);
                }
            }
            else if (value == null)
            {
                return null;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Signs, the exponent '+' and the decimal separator are free, while digits, 'E' and any
        /// other character each count as one symbol.
        /// </summary>
        private int GetSymbolsLength(string s)
        {
            return s.Count(c => {
                return c != '+' && c != '-' && c != _decimalSeparatorChar;
            });
        }

        /// <summary>
        /// Gets or sets the <see cref="Object"/> value to display
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// A format change re-renders only when there is a value; a null Value keeps its empty
        /// text.
        /// </summary>
        private static void OnStringFormatChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var txtBlock = target as ValueTextBlock;
            if (txtBlock.Value != null)
                txtBlock.OnValueChanged(txtBlock.Value);
        }
        /// <summary>
        /// Gets or sets the formatting string for the value as defined in <see cref="string.Format(string, object[])"/>
        /// </summary>
        public string StringFormat
        {
            get { return (String)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="IFormatProvider"/> to use when converting <see cref="Value"/> to <see cref="TextBlock.Text" />
        /// </summary>
        public IFormatProvider FormatProvider
        {
            get { return (IFormatProvider)GetValue(FormatProviderProperty); }
            set { SetValue(FormatProviderProperty, value); }
        }
    }
}
