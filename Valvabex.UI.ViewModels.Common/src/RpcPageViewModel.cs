/*
 * Runs a single protocol as a navigation page rather than a dialog. The title comes from the
 * protocol, closing navigates back to protocol selection, and navigation is blocked while a run is
 * active. Leaving the page aborts and reloads the product before base deactivation, and setting
 * Trigger to true starts the run.
 */
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.InstrumentViewModel;
using Valvabex.Protocols;

namespace Valvabex.UI.ViewModels.Common
{
    public class RpcPageViewModel : RpcHostViewModelBase
    {
        public RpcPageViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument, IProtocol protocol)
            : base(navigationController, dialogService, instrument)
        {
            Title = protocol.DisplayName;
            // The as cast leaves Protocol null when the given IProtocol is not a Protocol.
            Protocol = protocol as Protocol;
        }
        protected override void OnDeactivated()
        {
            ExecuteAbort(null);
            //Abort will not trigger exit of host page - force it
            ReloadProduct();
            base.OnDeactivated();
        }

        public override void ExecuteClose(object parameter)
        {
            NavigationController.NavigateTo(new NavigationCommandParameter(NavigationType.SelectProtocols));
        }

        public override bool CanExecuteNavigation(NavigationCommandParameter parameter)
        {
            return !IsRunning;
        }

        private bool _trigger;
        public bool Trigger
        {
            get
            {
                return _trigger;
            }
            set
            {
                // Only a false-to-true change acts. Because false is never stored, the run starts
                // at most once per instance, and PropertyChanged is raised after the run has
                // started.
                if (_trigger != value && value == true)
                {
                    _trigger = value;
                    ExecuteRunProtocol(null);
                    OnPropertyChanged("Trigger");
                }
            }
        }

    }
}
