/*
 * Extends the shared navigation controller with the data logger's settings and help dialogs. Modal
 * requests are always allowed. A SettingsPage request opens the settings dialog and, if it
 * succeeds, copies its column settings into the log view model. A modal request with a plain
 * parameter opens the About dialog. Other requests go to the base controller, and the view-key
 * overload always navigates as a page.
 */
namespace Valvabex.Instruments.DataLogger {
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Shell;

    using Valvabex.Instruments.DataLogger.Controls;
    using Valvabex.Instruments.DataLogger.Properties;
    using Valvabex.Instruments.DataLogger.ViewModels;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class DataLoggerNavigationController : NavigationController {
        #region Fields



        private DataLoggerNavigationBar _navigationBar;

        #endregion Fields

        #region Constructor

        public DataLoggerNavigationController(MainViewModel main, IDialogService dialogService)
            : base(main) {
            // The settings and help view models created in NavigateTo receive this same dialog
            // service.
            this.DialogService = dialogService;
        }

        #endregion Constructor

        #region Properties


        public DataLoggerNavigationBar NavigationBar {
            get { return _navigationBar; }
            set { _navigationBar = value; }
        }


        #endregion Properties

        #region Methods


        public override bool CanNavigateTo(NavigationCommandParameter parameter) {
            // Modal requests skip the base check, so the settings and help dialogs can open from
            // any state.
            if (parameter.NavigationType == NavigationType.Modal) return true;
            else return base.CanNavigateTo(parameter);
        }

        public override void NavigateTo(NavigationCommandParameter parameter) {
            var dl_parameter = parameter as DataLoggerNavigationParameter;
            if (dl_parameter != null)
            {
                switch (dl_parameter.NavigationKey)
                {
                    case DataLoggerView.SettingsPage:
                        var settings = new SettingsViewModel(this, DialogService);
                        var success = DialogService.DisplayDialogBox(DialogStatus.Settings, "Settings", settings, true);
                        // The edited column settings are copied only when the dialog returns true;
                        // otherwise they are dropped.
                        if(success) {
                           // HomeViewModel must be a LogViewModel here, because the result is used
                           // without a null check.
                           var logModel = (HomeViewModel as LogViewModel);
                           logModel.ColumnSettings.Equalize(settings.ColumnSettings);
                        }
                      // Returning here skips base navigation, so the settings key never becomes
                      // the current page.
                      return;
                }
                // Reached for keys other than SettingsPage; the base handles its navigation type.
                base.NavigateTo(parameter); 
            }
            else {
                // A plain parameter of Modal type opens the help dialog, and the dialog's result
                // is ignored.
                if (parameter.NavigationType == NavigationType.Modal) {
                    var help = new ViewModels.HelpViewModel(this, DialogService);
                    var success = DialogService.DisplayDialogBox(DialogStatus.Help, "About", help, true);
                     
                }
                else base.NavigateTo(parameter);
            }
        }

        public void NavigateTo(DataLoggerView view) {
            // This calls the base directly and skips the override above, so passing SettingsPage
            // here navigates as a page instead of opening the dialog.
            base.NavigateTo(new DataLoggerNavigationParameter(view,NavigationType.Page));
        }

    #endregion Methods

}
}
