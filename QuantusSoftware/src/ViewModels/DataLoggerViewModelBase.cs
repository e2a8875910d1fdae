/*
 * Common abstract base for this program's navigable view models; it only hands the navigation
 * controller and dialog service on to NavigationItemViewModel.
 */
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels;
using Valvabex.UI.Controls;

namespace Valvabex.Instruments.DataLogger.ViewModels
{
    public abstract class DataLoggerViewModelBase : NavigationItemViewModel
    {
        public DataLoggerViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
        }
    }
}
