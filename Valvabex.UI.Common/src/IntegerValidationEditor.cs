/*
 * Turns typed text into a validated integer and opens a numeric on-screen keyboard for it, and
 * supplies the keyboard types shared with the text and time editors. When a validation service is
 * set, the text is parsed, compared with its coerced value and then checked by the service; any
 * failure is reported and the current Value is kept. The keyboard path wraps a bound editor
 * context, or none, in a KeyboardEditorContext, whose Edit shows a dialog service and reports
 * whether the user confirmed and the context allowed the update. The two dialog services adapt
 * text and numeric keyboards to the one IKeyboardDialogService interface that Edit uses.
 */
using System;
using System.Linq;
using System.Windows;
using Valvabex.UI.Controls;

namespace Valvabex.UI.Common
{
using ViewModels;
    /// <summary>
    /// *** WARNING ***
    /// This editor is used by both left and right systems with very different virtual keyboards:
    /// the right system **must** detect change in input in the real-time, while the left system
    /// must wait until "Enter/OK" button clicked to update the text input.
    /// 
    /// The right system's setting IsVirtualKeyboardOnReal time for the editor instance will
    /// affect the OnTextChange behavior, which will cause double value update if OnTextChange
    /// event handing function is defined for the left system.
    /// 
    /// THE OnTextChange event handler is disabled for the  v2.6.0
    /// </summary>
    public class IntegerValidationEditor : IntegerEditor, IInputValidator, IKeyboardPropertyEditor
    {
        /// <summary>
        /// Context used by the keyboard path; if it does not implement IExternalEditorContext it is
        /// wrapped rather than used directly.
        /// </summary>
        public static readonly DependencyProperty KeyboardEditorContextProperty =
            DependencyProperty.Register("KeyboardEditorContext", typeof(ViewModels.IEditorContext), typeof(IntegerValidationEditor), new PropertyMetadata());

        /// <summary>
        /// When unset, ConvertTextToValue skips every check below and falls back to the base
        /// conversion.
        /// </summary>
        public static readonly DependencyProperty ValidationServiceProperty =
            DependencyProperty.Register("ValidationService", typeof(IEditorValidationService), typeof(IntegerValidationEditor), new PropertyMetadata());
        
        /// <summary>
        /// Display label passed with every error report, validation call and keyboard dialog.
        /// </summary>
        public static readonly DependencyProperty PropertyLabelProperty =
            DependencyProperty.Register("PropertyLabel", typeof(string), typeof(IntegerValidationEditor), new PropertyMetadata());

        protected override int? ConvertTextToValue(string text)
        {
            // Only the last segment of the binding path is reported, so a binding to
            // "Settings.Pump.Speed" is reported as "Speed". If Value has no binding, the name is
            // reported as null.
            var valueBinding = GetBindingExpression(ValueProperty);
            string fullPropertyName = valueBinding == null ? null : valueBinding.ParentBinding.Path.Path.Split('.').Last();
            if (ValidationService != null)
            {
                // Stays null if parsing throws, so a format error is reported with a null input
                // value.
                int? inputValue = null;
                try
                {
                    inputValue = ParseInt(text, CultureInfo);
                }
                catch (Exception)
                {
                    ValidationService.OnInputValueError(ValidationErrorType.IncorrectFormat, fullPropertyName, this.PropertyLabel, inputValue, Minimum, Maximum);
                    // Returning the current Value leaves the bound value unchanged when the text
                    // is rejected.
                    return Value;
                }
                // Any difference between the coerced and parsed values counts as out of range, and
                // the report carries Minimum and Maximum alongside the rejected input.
                var coercedValue = CoerceValue(inputValue);
                if (coercedValue != inputValue)
                {
                    ValidationService.OnInputValueError(ValidationErrorType.OutOfRange, fullPropertyName, this.PropertyLabel, inputValue, Minimum, Maximum);
                    return this.Value;
                }
                // The service is asked only after format and range pass; a false result keeps
                // Value, and this method sends no error report of its own for it.
                if (!ValidationService.Validate(fullPropertyName, this.PropertyLabel, inputValue))
                {
                    return Value;
                }
                return inputValue;
            }
            else
            {
                // Without a service, parsing and error handling are left to IntegerEditor.
                return base.ConvertTextToValue(text);
            }
        }

        /// <summary>
        /// Gets or sets the keyboard editor context associated with this editor
        /// </summary>
        public IEditorContext KeyboardEditorContext
        {
            get { return (IEditorContext)GetValue(KeyboardEditorContextProperty); }
            set { SetValue(KeyboardEditorContextProperty, value); }
        }

        public IEditorValidationService ValidationService
        {
            get { return (IEditorValidationService)GetValue(ValidationServiceProperty); }
            set { SetValue(ValidationServiceProperty, value); }
        }

        public string PropertyLabel
        {
            get { return (string)GetValue(PropertyLabelProperty); }
            set { SetValue(PropertyLabelProperty, value); }
        }

        protected override void OpenKeyboard(object parameter)
        {
            // The attached VirtualKeyboard flag turns the keyboard off for this element, and the
            // command then does nothing.
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
                return;

            // The property name handed to the context comes from the command parameter, so the
            // parameter is expected to be a KbdTextBox.
            var kbdTextBox = parameter as KbdTextBox;

            // A context that already implements IExternalEditorContext runs the edit itself;
            // otherwise a wrapper with a numeric keyboard for this editor's numeric type is built
            // on each call, with the bound context, possibly null, as its inner context.
            var editorContext = KeyboardEditorContext as IExternalEditorContext;
            if (editorContext == null)
            {
                editorContext = new KeyboardEditorContext(new NumberKbdDialogService(GetNumericType()), 
                    KeyboardEditorContext);
            }
            object newValue;
            // The dialog starts from the current Text.
            bool ok = editorContext.Edit(kbdTextBox.PropertyName, this.PropertyLabel, this.Text, out newValue);
            if (ok)
            {
                // A null result becomes an empty string, and the result is written to Text rather
                // than to Value.
                Text = newValue == null ? "" : newValue.ToString();
            }
        }
    }

    /// <summary>
    /// Adapts an optional IEditorContext to IExternalEditorContext by showing a keyboard dialog and
    /// forwarding the edit checks and the update notification to the inner context.
    /// </summary>
    public class KeyboardEditorContext : IExternalEditorContext
    {
        public KeyboardEditorContext(IKeyboardDialogService kbdService, IEditorContext editorContext)
        {
            this.KeyboardDialogService = kbdService;
            this.EditorContext = editorContext;
        }
        protected IKeyboardDialogService KeyboardDialogService { get; set; }

        protected IEditorContext EditorContext { get; set; }

        #region IEditorContext Implementation

        public bool CanEdit(string propertyName, string displayPropertyName, object currentValue)
        {
            // With no inner context every edit is allowed; CanUpdate below follows the same rule.
            return EditorContext == null || EditorContext.CanEdit(propertyName, displayPropertyName, currentValue);
        }

        public bool CanUpdate(string propertyName, string displayPropertyName, object currentValue, object newValue)
        {
            return EditorContext == null || EditorContext.CanUpdate(propertyName, displayPropertyName, currentValue, newValue);
        }

        public void OnUpdated(string propertyName, string displayPropertyName, object currentValue, object oldValue)
        {
            // With no inner context the update notification is dropped.
            if (EditorContext != null)
            {
                EditorContext.OnUpdated(propertyName, displayPropertyName, currentValue, oldValue);
            }
        }

        /// <summary>
        /// Performs editing value via external service
        /// </summary>
        /// <param name="propertyName">underlying property name</param>
        /// <param name="displayPropertyName">display label</param>
        /// <param name="currentValue">current value of the property</param>
        /// <param name="newValue">new value from editing</param>
        /// <returns>true - success, false - reverted or cancelled</returns>
        public bool Edit(string propertyName, string displayPropertyName, object currentValue, out object newValue)
        {
            // The dialog starts from the value's string form, or empty for null; newValue defaults
            // to the untouched current value, so a cancel hands back what came in.
            string value = currentValue == null ? "" : currentValue.ToString();
            newValue = currentValue;
            bool ok = false;
            // ok is read right after Show returns, so a confirmed result counts only if the
            // callback has already run by then.
            KeyboardDialogService.Show(value, displayPropertyName,
                kbdDialogResult =>
                {
                    // Only a Result equal to true counts as confirmation; any other close is
                    // treated as a cancel.
                    ok = kbdDialogResult.Result == true;
                    if (ok)
                    {
                        // The confirmed dialog text is checked as the new value; a refusal turns
                        // the confirmation into a failure, so the caller keeps its text.
                        if (CanUpdate(propertyName, displayPropertyName, currentValue, KeyboardDialogService.Text))
                        {
                            // OnUpdated receives the new text in its currentValue slot and the
                            // value the edit started from as oldValue.
                            OnUpdated(propertyName, displayPropertyName, KeyboardDialogService.Text, currentValue);
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                });

            if (ok)
            {
                // The result is the dialog's text string, not a parsed number.
                newValue = KeyboardDialogService.Text;
            }
            return ok;
        }
        #endregion
    }

    /// <summary>
    /// Text keyboard adapter: Show forwards MaxLength to the base dialog, and the explicit
    /// interface members expose the base Text and PropertyName.
    /// </summary>
    public class TextKbdDialogService : KbdDialogService, IKeyboardDialogService
    {
        /// <summary>
        /// The text editor's keyboard path never sets this, so there it keeps the int default of
        /// zero.
        /// </summary>
        public int MaxLength { get; set; }

        public void Show(string text, string propertyName, Action<KbdDialogResult> onClosedCallback)
        {
            base.Show(text, propertyName, onClosedCallback, MaxLength);
        }

        string IKeyboardDialogService.Text
        {
            get { return Text; }
            set { Text = value; }
        }

        string IKeyboardDialogService.PropertyName
        {
            get { return PropertyName; }
            set { PropertyName = value; }
        }
    }

    /// <summary>
    /// Numeric keyboard adapter that keeps the numeric type given at construction and passes it to
    /// the base dialog on every Show.
    /// </summary>
    public class NumberKbdDialogService : NumericKbdDialogService, IKeyboardDialogService
    {
        public NumberKbdDialogService(NumericType numericType)
        {
            NumericType = numericType;
        }
        public NumericType NumericType { get; set; }

        public void Show(string text, string propertyName, Action<KbdDialogResult> onClosedCallback)
        {
            // The two trailing flags are passed as false on every call.
            base.Show(text, propertyName, onClosedCallback,
                NumericType, false, false);
        }

        string IKeyboardDialogService.Text
        {
            get { return Text; }
            set { Text = value; }
        }

        string IKeyboardDialogService.PropertyName
        {
            get { return PropertyName; }
            set { PropertyName = value; }
        }
    }
}
