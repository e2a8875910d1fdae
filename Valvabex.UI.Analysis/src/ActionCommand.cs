/*
 * Wraps a pair of delegates as a WPF ICommand. The second class pairs a string key with a value,
 * so that a single command parameter can carry both.
 */
namespace Valvabex.UI.Analysis;

using System;
using System.Windows.Input;

public class ActionCommand : ICommand
{
    readonly Action<object> _execute;
    readonly Predicate<object> _canExecute;

    public ActionCommand(Action<object> execute)
        : this(execute, null)
    {
    }

    public ActionCommand(Action<object> execute, Predicate<object> canExecute)
    {
        if (execute == null)
        {
            throw new ArgumentNullException(nameof(execute));
        }
        _execute = execute;
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        // A command built without a predicate can always execute.
        return _canExecute == null ? true : _canExecute(parameter);
    }

    public event EventHandler CanExecuteChanged
    {
        // Handlers are attached to CommandManager.RequerySuggested, so WPF decides when CanExecute
        // is queried again; this class never raises the event itself.
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

    public void Execute(object parameter)
    {
        _execute(parameter);
    }
}

public class UnifiedWellCommandParameter
{
    public UnifiedWellCommandParameter()
    {
    }

    public UnifiedWellCommandParameter(string key, object value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; set; }
    public object Value { get; set; }
}
