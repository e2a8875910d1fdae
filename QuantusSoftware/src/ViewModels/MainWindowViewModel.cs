/*
 * Main view model for the window. It holds the dialog service and creates one
 * DataLoggerNavigationController bound to itself on first use. When the instrument finishes
 * initializing, it sends an automatic navigation request through that controller.
 */
namespace Valvabex.Instruments.DataLogger.ViewModels
{
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class MainWindowViewModel : MainViewModel
    {
        private readonly IDialogService _dialogService;
        private IViewModelsNavigation _navigator;

        public MainWindowViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        protected override void OnInstrumentInitialized()
        {
            // This parameter is a plain NavigationCommandParameter and is not Modal, so the
            // controller hands it to base navigation.
            this.NavigationController.NavigateTo(new NavigationCommandParameter(NavigationType.Automatic));
        }

        protected override void OnCurrentViewModelChanged(ViewModelBase oldValue, ViewModelBase newValue)
        {
            base.OnCurrentViewModelChanged(oldValue, newValue);
        }

        public IViewModelsNavigation NavigationController
        {
            get
            {
                // The controller is built on first access and reused after that, and it receives
                // the dialog service given to the constructor.
                if (_navigator == null)
                {
                    _navigator = new DataLoggerNavigationController(this, _dialogService);
                }

                return _navigator;
            }
        }
    }
}
