/*
 * Backs a dialog that asks for a tray barcode. The barcode is stored in upper case, and the action
 * command is enabled only while the barcode is non-empty and begins with "A". Both commands are
 * created on first read and then cached, so every binding shares one instance. Action and cancel
 * do nothing here; subclasses override them.
 */
using System;
using System.Windows.Input;
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.Instruments.Ares.ViewModels
{
    internal class ScanTrayViewModel : AresViewModelBase, IDialogCommands
    {
        private string _trayBarcode;
        private RelayCommand _actionCommand;
        private RelayCommand _cancelCommand;

        public ScanTrayViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            :
            base(navigationController, dialogService, managers)
        {
            managers.NotNull("managers");
            this.Title = Resources.ScanTrayDialogTitle;
            this.ActionCommandContent = Resources.ScanTrayDialogOK;
            this.CancelCommandContent = Resources.ScanTrayDialogCancel;
        }

        public string TrayBarcode
        {
            get { return _trayBarcode; }
            set
            {
                // The check compares the raw value before it is upper-cased, so setting "a1" over
                // a stored "A1" stores "A1" again and still raises PropertyChanged; null stays
                // null.
                if (_trayBarcode != value)
                {
                    _trayBarcode = value?.ToUpper();
                    OnPropertyChanged("TrayBarcode");
                }
            }
        }


        public ICommand ActionCommand
        {
            get
            {
                if (_actionCommand == null)
                {
                    // Created lazily, and it reads CanExecuteAction each time the command asks
                    // whether it may run.
                    _actionCommand = new RelayCommand(p => ExecuteAction(p), p => CanExecuteAction(p));
                }

                return _actionCommand;
            }
        }

        public virtual bool CanExecuteAction(object parameter)
        {
            // For "a12" the stored value is "A12", so the command is enabled; "B12", an empty
            // value or null disables it.
            return !String.IsNullOrEmpty(TrayBarcode) && TrayBarcode.ToUpper().StartsWith("A");
        }

        public virtual void ExecuteAction(object parameter)
        {

        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(p => ExecuteCancel(p), p => CanExecuteCancel(p));
                }

                return _cancelCommand;
            }
        }

        public virtual bool CanExecuteCancel(object parameter)
        {
            return true;
        }

        public virtual void ExecuteCancel(object parameter)
        {

        }

        public object ActionCommandContent { get; set; }
        public object CancelCommandContent { get; set; }
    }
}
