/*
 * Edits a double value and, when a ValidationService is set, checks typed text before it reaches
 * the bound value. The text is checked for a parse failure, then range, then decimal precision and
 * then the service's own rule. Each failure is reported to the service and returns the current
 * Value, so the bound value stays as it was. Without a service, the base DoubleEditor conversion
 * is used. The editor can also open a numeric on-screen keyboard, and it shows NaN as empty text.
 */
using Valvabex.UI.Controls;
using System;
using System.Linq;
using System.Windows;
using Valvabex.UI.ViewModels;


namespace Valvabex.UI.Common
{
    public class DoubleValidationEditor : DoubleEditor, IInputValidator, IKeyboardPropertyEditor
    {
        public static readonly DependencyProperty KeyboardEditorContextProperty = DependencyProperty.Register(
            nameof(KeyboardEditorContext),
            typeof(IEditorContext),
            typeof(DoubleValidationEditor),
            new PropertyMetadata());

        /// <summary>
        /// Allowed digits after the decimal point, by default 1; it is checked only when a
        /// ValidationService is set.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register(
            nameof(Precision),
            typeof(int),
            typeof(DoubleValidationEditor),
            new PropertyMetadata(1));

        public static readonly DependencyProperty ValidationServiceProperty = DependencyProperty.Register(
            nameof(ValidationService), typeof(IEditorValidationService), typeof(DoubleValidationEditor),
            new PropertyMetadata());

        public static readonly DependencyProperty PropertyLabelProperty = DependencyProperty.Register(
            nameof(PropertyLabel), typeof(string), typeof(DoubleValidationEditor), new PropertyMetadata());

        /// <summary>
        /// The last segment of the Value binding path is used as the property name, or null if
        /// Value is not bound.
        /// </summary>
        protected override double? ConvertTextToValue(string text)
        {
            // For example, a Value bound to "Settings.Pressure" gives the property name
            // "Pressure".
            var valueBinding = GetBindingExpression(ValueProperty);
            string propertyName = valueBinding == null ? null : valueBinding.ParentBinding.Path.Path.Split('.').Last();

            if (ValidationService != null)
            {
                // Stays null when parsing throws, so the parse error is reported with a null
                // value.
                double? value = null;
                try
                {
                    value = ParseDouble(text, CultureInfo);

                }
                catch
                {
                    ValidationService.OnInputValueError(
                        ValidationErrorType.ValueShouldBeDouble,
                        propertyName,
                        PropertyLabel,
                        value,
                        Minimum,
                        Maximum,
                        Precision);
                    return Value;
                }
                // A value that CoerceValue changes is reported as out of range between Minimum and
                // Maximum.
                if (CoerceValue(value) != value)
                {
                    ValidationService.OnInputValueError(
                        ValidationErrorType.ValueOutOfRange,
                        propertyName,
                        PropertyLabel,
                        value,
                        Minimum,
                        Maximum,
                        Precision);
                    return Value;
                }
                if (value != null)
                {
                    // The count from GetLengthAfterDecimalPoint for the parsed value is compared
                    // with Precision.
                    if (Tools.GetLengthAfterDecimalPoint((double)value, CultureInfo) > Precision)
                    {
                        ValidationService.OnInputValueError(
                        ValidationErrorType.InvalidPrecision,
                        propertyName,
                        PropertyLabel,
                        value,
                        Minimum,
                        Maximum,
                        Precision);
                        return Value;
                    }
                }
                // The service's own rule runs last, and only after the built-in checks have
                // passed.
                if (!ValidationService.Validate(
                    propertyName,
                    PropertyLabel,
                    value))
                {
                    return Value;
                }

                return value;
            }
            else return base.ConvertTextToValue(text);
        }
        /// <summary>
        /// Does nothing when the virtual keyboard is disabled for this element. Otherwise it uses
        /// KeyboardEditorContext as the external editor when it is one, or else wraps it with a
        /// numeric keyboard service for this editor's number type.
        /// </summary>
        protected override void OpenKeyboard(object parameter)
        {
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
                return;
            KbdTextBox textBox = parameter as KbdTextBox;

            IExternalEditorContext externalEditor = KeyboardEditorContext as IExternalEditorContext;
            if (externalEditor == null)
            {
                externalEditor = new KeyboardEditorContext(new NumberKbdDialogService(GetNumericType()), KeyboardEditorContext);
            }            
            object result;
            if (externalEditor.Edit(textBox.PropertyName, this.PropertyLabel, Text, out result))
            {
                // Writes back only when the edit succeeds; a null result becomes empty text.
                Text = result == null ? "" : result.ToString();
            }
        }

        protected override string ConvertValueToText()
        {

            // NaN is shown as an empty box instead of the text form of NaN.
            if (Value != null && double.IsNaN((double)Value))
                return string.Empty;

            return base.ConvertValueToText();
        }        

        public IEditorContext KeyboardEditorContext
        {
            get { return (IEditorContext)GetValue(KeyboardEditorContextProperty); }
            set { SetValue(KeyboardEditorContextProperty, value); }
        }

        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        public IEditorValidationService ValidationService
        {
            get { return (IEditorValidationService)GetValue(ValidationServiceProperty); }
            set { SetValue(ValidationServiceProperty, value); }
        }
        public string PropertyLabel
        {
            get
            {
                return (string)GetValue(PropertyLabelProperty);
            }
            set
            {
                SetValue(PropertyLabelProperty, value);
            }
        }
    }   
}
