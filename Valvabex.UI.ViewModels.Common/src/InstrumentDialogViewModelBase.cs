/*
 * Base view model for dialogs tied to an instrument. It passes the dialog service's opened,
 * closing and closed events to overridable hooks, but only for a dialog whose data context is this
 * instance. It also exposes a lazily built action command whose execution and enablement are
 * routed to virtual methods. Subclasses override the OnDialog hooks and
 * ExecuteAction/CanExecuteAction rather than handling the service events themselves.
 */
using System.Windows.Input;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.UI.ViewModels.Common
{
    public class InstrumentDialogViewModelBase : InstrumentNavigationItemViewModel, IDialogCommands
    {

        private RelayCommand _actionCommand;

        public InstrumentDialogViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService,InstrumentViewModel.InstrumentViewModel instrument)
            : base(navigationController, dialogService, instrument)
        {
            // All three handlers are attached in the constructor, so the hooks can fire from
            // construction on for any dialog shown with this instance as its data context.
            DialogService.DialogClosed += DialogService_DialogClosed;
            DialogService.DialogClosing += DialogService_DialogClosing;
            DialogService.DialogOpened += DialogService_DialogOpened;
        }

        protected virtual void OnDialogOpened(DialogEventArgs e) { }
        protected virtual void OnDialogClosing(DialogClosingEventArgs e) { }
        protected virtual void OnDialogClosed(DialogEventArgs e) { }

        private void DialogService_DialogClosed(object sender, DialogEventArgs e)
        {
            // The reference check keeps events for dialogs bound to other objects from reaching
            // OnDialogClosed.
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
                // Built on first access and cached, so every binding shares one command whose
                // CanExecute always asks the virtual CanExecuteAction, which defaults to true.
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
                // No cancel command is provided; this getter always returns null.
                return null;
            }
        }

        public object CancelCommandContent { get; set; }
    }
}
