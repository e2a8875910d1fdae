namespace Valvabex.UI.ViewModels
{
    using Valvabex.UI.ViewModels.Dialogs;
    using System.Windows.Input;

    /// <summary>
    /// This interface is used by Navigation controller class and all its workflow object to carry out 
    /// navigations from one step of the instrument control to another
    /// </summary>
    public interface INavigationItem
    {
        /// <summary>
        /// Gets the navigation command which is used by UI framework to activate navigations
        /// </summary>
        /// <value>The back command.</value>
        ICommand NavigationCommand { get; }

        /// <summary>
        /// Gets or sets the navigation controller. The navigation controller is responsible for driving the entire
        /// UI and changing the concequitive steps of the instrument control.
        /// </summary>
        /// <value>The navigation controller.</value>
        IViewModelsNavigation NavigationController { get; set; }

        /// <summary>
        /// Gets or sets the dialog service. The dialog service is used by a view model to show its own dialogs.
        /// </summary>
        /// <value>The dialog service.</value>
        IDialogService DialogService { get; set; }
    }
}
