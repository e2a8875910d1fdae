/*
 * Backs the column settings dialog: it edits a clone of the log view's ColumnSettings, lets OK
 * close the dialog with true only while at least one column stays enabled, and lets Cancel close
 * it with false. Because only the clone changes here, the log view's settings stay as they were
 * while the dialog is open.
 */
using System.Windows;
using System.Windows.Input;

using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels;

namespace Valvabex.Instruments.DataLogger.ViewModels
{
    public class SettingsViewModel : NavigationItemViewModel
    {
        private RelayCommand _OKCommand;
        private RelayCommand _CancelCommand;


        private DataLoggerColumnSettings _ColumnSettings;

        #region Constructor
        public SettingsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            DataLoggerNavigationController ctrler = navigationController as DataLoggerNavigationController;
            LogViewModel logViewModel = ctrler.HomeViewModel as LogViewModel;

            // Needs the navigator's HomeViewModel to be a LogViewModel; cloning means edits made
            // in the dialog do not reach the live settings or the saved user settings.
            ColumnSettings = logViewModel.ColumnSettings.Clone() as DataLoggerColumnSettings;
        }
        #endregion

        #region Properties
        public DataLoggerColumnSettings ColumnSettings
        {
            get
            {
                return _ColumnSettings;
            }

            set
            {
                if (_ColumnSettings == value) return;

                _ColumnSettings = value;
                OnPropertyChanged("ColumnSettings");
            }
        }
        #endregion

        #region Commands
        public ICommand OKCommand
        {
            get
            {
                if (_OKCommand == null)
                {
                    _OKCommand = new RelayCommand(
                        param => this.ExecuteOKCommand(param),
                        param => this.CanExecuteOKCommand(param));
                }
                return _OKCommand;
            }
        }

        public virtual bool CanExecuteOKCommand(object parameter)
        {
            // Returns false only when all ten flags are off; for example, if just ShowStatus is
            // on, OK stays enabled, so an export can never lose every column.
            if (!ColumnSettings.ShowSampleID &&
                !ColumnSettings.ShowProtocol &&
                !ColumnSettings.ShowConcentration &&
                !ColumnSettings.ShowUnit &&
                !ColumnSettings.ShowTime &&
                !ColumnSettings.ShowRawData &&
                !ColumnSettings.ShowLowStandard &&
                !ColumnSettings.ShowHighStandard &&
                !ColumnSettings.ShowVolume &&
                !ColumnSettings.ShowStatus) return false;

            return true;
        }

        /// <summary>
        /// Closes the dialog with a true result and applies nothing to the log's settings here.
        /// </summary>
        public virtual void ExecuteOKCommand(object parameter)
        {
            DialogService.CloseCurrentDialog(true);
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    _CancelCommand = new RelayCommand(
                        param => this.ExecuteCancelCommand(param),
                        param => this.CanExecuteCancelCommand(param));
                }
                return _CancelCommand;
            }
        }

        public virtual bool CanExecuteCancelCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Closes with false and leaves the edited clone unused.
        /// </summary>
        public virtual void ExecuteCancelCommand(object parameter)
        {
            DialogService.CloseCurrentDialog(false);
        }
        #endregion
    }
}
