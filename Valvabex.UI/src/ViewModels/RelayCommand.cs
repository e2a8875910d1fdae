/*
 * Wraps an execute delegate and an optional predicate as an ICommand; NumericEditor uses it for
 * OpenKeyboardCommand.
 */
namespace Valvabex.UI.ViewModels
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Command running a delegate; the same shape as Valvabex.UI.Analysis.ActionCommand.
    /// CanExecuteChanged is forwarded to CommandManager.RequerySuggested.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                // Failing at construction stops a null delegate from surfacing later as an
                // exception inside Execute.
                throw new ArgumentNullException(nameof(execute));
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command can always execute.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // WPF re-queries CanExecute whenever the CommandManager raises RequerySuggested, such
            // as after input or a focus change. CommandManager keeps these handlers only weakly,
            // so a subscriber must hold its own reference to the handler.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
