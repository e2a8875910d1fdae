/*
 * Base view model for dialogs that are navigation items without an instrument. It passes the
 * dialog service's opened, closing and closed events to overridable hooks, but only when the
 * dialog's data context is this instance. It also offers a cached action command whose execution
 * and enablement are routed to virtual methods.
 */
using Valvabex.UI.ViewModels.Dialogs;
using System.Windows.Input;

namespace Valvabex.UI.ViewModels.Common
{
    public class NavigationDialogViewModelBase : NavigationItemViewModel, IDialogCommands
    {
        private RelayCommand _actionCommand;

        public NavigationDialogViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            // Subscribed in the constructor, so the hooks can fire from construction on.
            DialogService.DialogClosed += DialogService_DialogClosed;
            DialogService.DialogClosing += DialogService_DialogClosing;
            DialogService.DialogOpened += DialogService_DialogOpened;
        }


        protected virtual void OnDialogOpened(DialogEventArgs e) { }
        protected virtual void OnDialogClosing(DialogClosingEventArgs e) { }
        protected virtual void OnDialogClosed(DialogEventArgs e) { }

        private void DialogService_DialogClosed(object sender, DialogEventArgs e)
        {
            // Events for dialogs bound to other objects are ignored by this reference check.
            if (e.DialogContext.DialogDataContext == this)
            {
                OnDialogClosed(e);
            }
        }

        private void DialogService_DialogOpened(object sender, DialogEventArgs e)
        {
            if (e.DialogContext.DialogDataContext == this)
            {
                OnDialogOpened(e);
            }
        }

        private void DialogService_DialogClosing(object sender, DialogClosingEventArgs e)
        {
            if (e.DialogContext.DialogDataContext == this)
            {
                OnDialogClosing(e);
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                // Created once on first access and reused, with CanExecute delegated to the
                // virtual CanExecuteAction, which defaults to true.
                if (_actionCommand == null)
                {
                    _actionCommand = new RelayCommand(p =>
                    {
                        ExecuteAction(p);
                    },
                    p =>
                    {
                        return CanExecuteAction(p);
                    });
                }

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
            get
            {
                // This base never provides a cancel command.
                return null;
            }
        }

        public object CancelCommandContent { get; set; }
    }
}
