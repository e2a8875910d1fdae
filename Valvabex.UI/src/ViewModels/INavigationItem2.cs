namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// This interface adds one method to INavigationItem, which is then used by ViewModelsNavigator class to execute
    /// navigations from one item to others.
    /// </summary>
    public interface INavigationItem2
    {
        /// <summary>
        /// Determines whether this instance [can deactivate] the specified parameter. This method is called by ViewModelsNavigator class
        /// when any navigation is requested. If the current view model wants to do something in case of navigation, e.g. save settings
        /// it can intercept this call and do the necessary corrections.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can deactivate the specified parameter; otherwise, <c>false</c>.</returns>
        bool CanDeactivate(NavigationCommandParameter parameter);
    }
}
