using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Text box for touch screens: a click or touch on it runs Command (with CommandParameter, or
    /// the box itself when none is set), which normally opens the virtual keyboard.
    /// </summary>
    public class KbdTextBox : TextBox
    {
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register("PropertyName", typeof(string), typeof(KbdTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(KbdTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(KbdTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty IsPasswordEnabledProperty =
            DependencyProperty.Register("IsPasswordEnabled", typeof(bool), typeof(KbdTextBox), new PropertyMetadata(false));

        private ICommand _openVirtualKeyboardCommand;

        static KbdTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KbdTextBox), new FrameworkPropertyMetadata(typeof(KbdTextBox)));
        }

        /// <summary>
        /// Name of the edited property, shown as the keyboard dialog's title.
        /// </summary>
        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// When true the template shows a password box (PART_Password) instead of the text.
        /// </summary>
        public bool IsPasswordEnabled
        {
            get { return (bool)GetValue(IsPasswordEnabledProperty); }
            set { SetValue(IsPasswordEnabledProperty, value); }
        }

        /// <summary>
        /// Command that opens the virtual keyboard for this box through OpenVirtualKeyboard.
        /// </summary>
        public ICommand OpenVirtualKeyboardCommand
        {
            get
            {
                if (_openVirtualKeyboardCommand == null)
                    _openVirtualKeyboardCommand = new KeyboardCommand(OpenVirtualKeyboard);
                return _openVirtualKeyboardCommand;
            }
        }

        /// <summary>
        /// Opens the text keyboard; on OK the box takes the typed text.
        /// </summary>
        protected virtual void OpenVirtualKeyboard(object parameter)
        {
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
                return;
            var textBox = parameter as KbdTextBox ?? this;
            var kbdDialog = new KbdDialogService();
            kbdDialog.Show(textBox, result =>
            {
                if (result.Result == true)
                    textBox.Text = kbdDialog.Text;
            });
        }

        /// <summary>
        /// Called when the text changes while IsPasswordEnabled is set.
        /// </summary>
        protected virtual void OnPasswordChanged()
        {
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IsPasswordEnabled)
                OnPasswordChanged();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (e.StylusDevice == null)
                ExecuteCommand();
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            ExecuteCommand();
        }

        private void ExecuteCommand()
        {
            var command = Command;
            var parameter = CommandParameter ?? this;
            if (IsEnabled && command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        private class KeyboardCommand : ICommand
        {
            private readonly Action<object> _execute;

            public KeyboardCommand(Action<object> execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _execute(parameter);
            }
        }
    }
}
