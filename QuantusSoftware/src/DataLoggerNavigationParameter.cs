/*
 * Uses the data logger's view keys as the generic navigation parameter. Each constructor passes
 * its arguments to the base, and the view-key constructor defaults to page navigation.
 */
namespace Valvabex.Instruments.DataLogger {
    using Valvabex.UI.ViewModels;

    public class DataLoggerNavigationParameter : NavigationParameterBase<DataLoggerView>{


        #region Constructors

        public DataLoggerNavigationParameter() : base() { }

        public DataLoggerNavigationParameter(NavigationType navigationType) :base(navigationType) {}

        public DataLoggerNavigationParameter(DataLoggerView view, NavigationType navigationType = NavigationType.Page) 
            : base(view , navigationType) {}

        #endregion
    }

    /// <summary>
    /// DataLoggerNavigationController opens a dialog for SettingsPage and passes any other key to
    /// base navigation.
    /// </summary>
    public enum DataLoggerView {
        LoggerPage,
        SettingsPage
    }

}
