namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// This enum defines all valid navigations
    /// </summary>
    public enum NavigationType
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        None,

        /// <summary>
        /// Go to the first view model of a navigation
        /// </summary>
        Home,

        /// <summary>
        /// Go back 1 step from the current
        /// </summary>
        Back,

        /// <summary>
        /// Go to the next view model from the current
        /// </summary>
        Next,

        /// <summary>
        /// Show help of the actual view model
        /// </summary>
        Help,

        /// <summary>
        /// Exit
        /// </summary>
        Exit,

        /// <summary>
        /// Navigations the applications define for their own controllers
        /// </summary>
        Automatic,
        Dialog,
        Modal,
        Page,
        Redirect,
        SelectProtocols,
        Series,
        Virtual,

        /// <summary>
        /// Other names of Next (to a page by its key) and of Back
        /// </summary>
        Child = Next,
        Forward = Next,
        Open = Next,
        ResetNavigation = Next,
        normalView = Next,
        Close = Back
    }

    /// <summary>
    /// This instance defines the standard navigation interface for consequent view models.
    /// The view models could be placed either within one window (i.e. shuffled around within the same window),
    /// or opened one for each window.
    /// </summary>
    public interface IViewModelsNavigation
    {
        /// <summary>
        /// Gets the navigation stepas count.
        /// </summary>
        /// <value>The navigation stepas count.</value>
        int NavigationStepsCount { get; }

        /// <summary>
        /// Determines whether this instance [can navigate to] the specified parameter. This method is usually called in a CanExecute event of a navigation
        /// button's command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance [can navigate to] the specified parameter; otherwise, <c>false</c>.</returns>
        bool CanNavigateTo(NavigationCommandParameter parameter);

        /// <summary>
        /// Excutes the specified parameter. This method is usually called from the Execute method of command assigned to a navigation button.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        void NavigateTo(NavigationCommandParameter parameter);
    }
}
