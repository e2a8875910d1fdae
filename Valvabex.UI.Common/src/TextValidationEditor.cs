/*
 * Adds length-based validation and an on-screen text keyboard to a KbdTextBox. On every text
 * change, when a validation service is set, the text length is checked against Minimum and Maximum
 * and the text is then passed to the service; rejected text is replaced and the change is not
 * passed on to the base handler. LastValidatedText is the state that both the change handler and
 * CoerceValue fall back to. The constructor wires the control's Command to a lazily built command
 * that opens the keyboard through a KeyboardEditorContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvabex.UI.Controls;

namespace Valvabex.UI.Common
{
using ViewModels;
    /// <summary>
    /// This base editor enables input validation and virtual keyboard
    /// </summary>
    public class TextValidationEditor : KbdTextBox, IInputValidator, IKeyboardPropertyEditor
    {
        /// <summary>
        /// Maximum text length, 255 by default; CoerceValue rejects longer text.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(TextValidationEditor), new UIPropertyMetadata(255, OnMaximumChanged));
        
        /// <summary>
        /// Minimum text length; the default of -1 lets any length, including empty, pass.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(TextValidationEditor), new UIPropertyMetadata(-1, OnMinimumChanged));

        public static readonly DependencyProperty KeyboardEditorContextProperty =
            DependencyProperty.Register("KeyboardEditorContext", typeof(ViewModels.IEditorContext), typeof(TextValidationEditor), new PropertyMetadata());

        public static readonly DependencyProperty ValidationServiceProperty =
            DependencyProperty.Register("ValidationService", typeof(IEditorValidationService), typeof(TextValidationEditor), new PropertyMetadata());
        
        public static readonly DependencyProperty PropertyLabelProperty =
            DependencyProperty.Register("PropertyLabel", typeof(string), typeof(TextValidationEditor), new PropertyMetadata());

        /// <summary>
        /// Created on first access to OpenKeyboardCommand and reused afterwards.
        /// </summary>
        private RelayCommand _openKeyboardCommand = null;

        public TextValidationEditor()
        {
            // Reading the property here builds the command, so the control's Command opens the
            // keyboard from construction on.
            Command = this.OpenKeyboardCommand;
        }

        #region Input Validation 
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (ValidationService != null)
            {
                var bindingExpression = this.GetBindingExpression(TextBox.TextProperty);

                // Unlike the integer and time editors, an unbound editor falls back to its element
                // Name.
                string fullPropertyName = bindingExpression != null ? bindingExpression.ParentBinding.Path.Path.Split('.').Last() : this.Name; 

                var validText = CoerceValue(Text);
                if (validText != Text)
                {
                    // The report carries the rejected text; assigning the fallback text raises a
                    // nested text change that goes through these same checks, and the return keeps
                    // the rejected text from reaching the base handler.
                    ValidationService.OnInputValueError(ValidationErrorType.OutOfRange, fullPropertyName, this.PropertyLabel, this.Text, this.Minimum, this.Maximum);
                    Text = validText;
                    return;
                }
                if (!ValidationService.Validate(fullPropertyName, PropertyLabel, Text))
                {
                    // A service refusal restores the last accepted text without an error report
                    // from this editor.
                    Text = LastValidatedText;
                    return;
                }                
            }
            // Reached only by accepted text, or by any text when no service is set, so
            // LastValidatedText tracks the last text the base handler saw.
            LastValidatedText = Text;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Returns the text unchanged when its length lies within Minimum and Maximum inclusive,
        /// and LastValidatedText otherwise; null counts as empty. With Maximum 5, "abcdef" (length
        /// 6) yields the last accepted text, while "abcde" passes.
        /// </summary>
        protected virtual string CoerceValue(string inputText)
        {
            var inputString = (inputText ?? "");
            if (inputString.Length < Minimum)
            {
                return LastValidatedText;
            }
            if (inputString.Length > Maximum)
            {
                return LastValidatedText;
            }
            return inputString;
        }
        
        public string LastValidatedText { get; set; }

        /// <summary>
        /// Gets or sets Maximum 
        /// </summary>
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Static property callback that forwards the old and new values to the overridable
        /// instance hook; Minimum uses the same pattern.
        /// </summary>
        private static void OnMaximumChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var editor = o as TextValidationEditor;
            if (editor != null)
            {
                editor.OnMaximumChanged((int)e.OldValue, (int)e.NewValue);
            }
        }

        /// <summary>
        /// Empty hook for subclasses; this class does nothing on a change.
        /// </summary>
        protected virtual void OnMaximumChanged(int oldValue, int newValue)
        {
        }

        /// <summary>
        /// Gets or sets Minimum
        /// </summary>
        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var editor = o as TextValidationEditor;
            if (editor != null)
            {
                editor.OnMinimumChanged((int)e.OldValue, (int)e.NewValue);
            }
        }

        protected virtual void OnMinimumChanged(int oldValue, int newValue)
        {
        }

        #endregion

        #region Virtual Keyboard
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

        protected ICommand OpenKeyboardCommand
        {
            get
            {
                if (_openKeyboardCommand == null)
                {
                    _openKeyboardCommand = new RelayCommand(p => this.ExecuteOpenKeyboard(p), p => this.CanExecuteOpenKeyboard(p));
                }
                return _openKeyboardCommand;
            }
        }

        /// <summary>
        /// Always true here, so the keyboard command stays enabled unless a subclass overrides
        /// this.
        /// </summary>
        public virtual bool CanExecuteOpenKeyboard(object parameter)
        {
            return true;
        }

        public virtual void ExecuteOpenKeyboard(object parameter)
        {
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
                return;

            var editorContext = KeyboardEditorContext as IExternalEditorContext;
            if (editorContext == null)
            {
                // Fallback wrapper with a text keyboard; it is built on each call and its
                // MaxLength is left unset.
                editorContext = new KeyboardEditorContext(new TextKbdDialogService(), KeyboardEditorContext);
            }
            object newValue;
            // Uses this editor's own PropertyName, while the integer and time editors take it from
            // the command parameter.
            bool ok = editorContext.Edit(this.PropertyName, this.PropertyLabel, this.Text, out newValue);
            if (ok)
            {
                // A null result becomes an empty string; assigning Text runs OnTextChanged, so
                // keyboard input is checked the same way as typed input.
                this.Text = newValue == default(string) ? "" : newValue.ToString();
            }
        }
        #endregion
    }
}
