/*
 * Adds nothing to DataLoggerViewModelBase and only passes the navigation controller and dialog
 * service to its base constructor.
 */
namespace Valvabex.Instruments.DataLogger.ViewModels
{
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class HomeViewModel : DataLoggerViewModelBase
    {
        public HomeViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
        }
    }
}
