/*
 * Gives dialog view models an action command that is created on first read and routes to virtual
 * methods for subclasses to override. By default the action is always enabled and does nothing,
 * and CancelCommand is null.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System.Windows.Input;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// Dialog screen: the action/cancel commands and button contents a dialog shows
    /// (as Valvabex.UI.ViewModels.Common's InstrumentDialogViewModelBase, over the application's managers).
    /// </summary>
    public class AresDialogViewModelBase : AresViewModelBase, IDialogCommands
    {
        private RelayCommand _actionCommand;

        public AresDialogViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
        }

        public ICommand ActionCommand
        {
            get
            {
                // The command is built once and reused, so every binding that reads it gets the
                // same instance.
                if (_actionCommand == null)
                    _actionCommand = new RelayCommand(p => ExecuteAction(p), p => CanExecuteAction(p));
                return _actionCommand;
            }
        }

        public virtual bool CanExecuteAction(object parameter)
        {
            return true;
        }

        public virtual void ExecuteAction(object parameter)
        {
        }

        public object ActionCommandContent { get; set; }

        public ICommand CancelCommand
        {
            // Always null.
            get { return null; }
        }

        public object CancelCommandContent { get; set; }
    }
}
