/*
 * View model for a dialog that takes front and back tray barcodes. Both barcodes are stored in
 * upper case. A tray code counts as valid when it starts with "F" for the front tray or "B" for
 * the back tray. The scan command packs the validity of both trays into ValidBarcodes, together
 * with a counter of how many scans have run. The action command closes the dialog with a true
 * result, and it is enabled only when at least one barcode is present and every barcode that is
 * present is valid. The button captions come from resources and are set in the constructor.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Valvabex.Generics;

    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.Controls;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class ScanTraysViewModel : AresViewModelBase, IDialogCommands
    {
        #region fields
        private string _frontTrayBarcode;
        private string _backTrayBarcode;
        private RelayCommand _actionCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _scanCommand;
        /// <summary>
        /// Bit 0x01 marks a valid front code, bit 0x02 marks a valid back code, and the bits from 8
        /// upward count the scans.
        /// </summary>
        private int _validBarcodes;
        #endregion

        public ScanTraysViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Validations.NotNull(managers, "managers");

            Title = Valvabex.Instruments.Ares.Properties.Resources.ScanTrayDialogTitle;
            ActionCommandContent = Valvabex.Instruments.Ares.Properties.Resources.ScanTrayDialogOK;
            CancelCommandContent = Valvabex.Instruments.Ares.Properties.Resources.ScanTrayDialogCancel;
        }


        #region Public Properties

        public string FrontTrayBarcode
        {
            get
            {
                return _frontTrayBarcode;
            }
            set
            {
                if(this._frontTrayBarcode != value)
                {
                    // The code is stored in upper case, so the prefix checks below match the
                    // letters regardless of how the scanner cased them.
                    this._frontTrayBarcode = (value != null) ? value.ToUpper() : value; // workaround for scanner weirdness
                    this.OnPropertyChanged("FrontTrayBarcode");
                }
            }
        }

        public string BackTrayBarcode
        {
            get
            {
                return _backTrayBarcode;
            }
            set
            {
                if(this._backTrayBarcode != value)
                {
                    this._backTrayBarcode = (value != null) ? value.ToUpper() : value; // workaround for scanner weirdness
                    this.OnPropertyChanged("BackTrayBarcode");
                }
            }
        }


        /// <summary>
        /// Packed scan result; see ExecuteScan for how the value is built.
        /// </summary>
        public int ValidBarcodes
        {
            get
            {
                return _validBarcodes;
            }
            set
            {
                if(_validBarcodes != value)
                {
                    _validBarcodes = value;
                    OnPropertyChanged("ValidBarcodes");
                }
            }
        }

        public ICommand ScanCommand
        {
            get
            {
                if(_scanCommand == null)
                {
                    _scanCommand = new RelayCommand(p => { ExecuteScan(p); }
                                                         , p => { return CanExecuteScan(p); }
                                                          );
                }

                return _scanCommand;
            }
        }

        public virtual bool CanExecuteScan(object parameter)
        {
            return true;
        }

        public virtual void ExecuteScan(object parameter)
        {
            try
            {
                int result = 0;
                // Each tray sets its own bit only if its code is non-empty and carries the
                // expected prefix.
                if(!string.IsNullOrEmpty(FrontTrayBarcode) && FrontTrayBarcode.ToUpper().StartsWith("F"))
                {
                    result |= 0x01;
                }
                if(!string.IsNullOrEmpty(BackTrayBarcode) && BackTrayBarcode.ToUpper().StartsWith("B"))
                {
                    result |= 0x02;
                }
                // Shift binds tighter than OR, so the old count is taken from bits 8 and up,
                // increased by one, and shifted back into place. For example, a value of 0x0103
                // followed by a scan where only the front code is valid gives 0x0201. Because the
                // counter always changes, the value always differs and notification fires on every
                // scan, even when the validity bits are unchanged.
                ValidBarcodes = result | ((ValidBarcodes >> 8) + 1) << 8;
            }
            catch(Exception ex)
            {
                // Any exception is logged and swallowed, so ValidBarcodes keeps its previous
                // value.
                Logger.Error("Tray scan error", ex);
            }
        }
        #endregion

        #region ActionCommand
        public ICommand ActionCommand
        {
            get
            {
                if(_actionCommand == null)
                {
                    _actionCommand = new RelayCommand(p => { ExecuteAction(p); }
                                                     , p => { return CanExecuteAction(p); }
                                                      );
                }

                return _actionCommand;
            }
        }

        public virtual bool CanExecuteAction(object parameter)
        {
            // An empty or null code counts as absent rather than invalid.
            bool front = !string.IsNullOrEmpty(FrontTrayBarcode);
            bool back = !string.IsNullOrEmpty(BackTrayBarcode);

            // With both codes absent, OK stays disabled.
            bool retVal = front || back;

            if(retVal)
            {
                // Each code that is present must have its tray's prefix. For example, front "F12"
                // with an empty back code passes, while front "F12" with back "X7" fails.
                if(front && !FrontTrayBarcode.ToUpper().StartsWith("F"))
                {
                    retVal = false;
                }

                if(back && !BackTrayBarcode.ToUpper().StartsWith("B"))
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        public virtual void ExecuteAction(object parameter)
        {
            // The value true is passed as the dialog result, which lets the caller tell an
            // accepted dialog apart from a cancelled one.
            DialogService.CloseCurrentDialog(true);
        }
        #endregion

        #region CancelCommand
        public ICommand CancelCommand
        {
            get
            {
                if(_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(p => { ExecuteCancel(p); }
                                                     , p => { return CanExecuteCancel(p); }
                                                      );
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
        #endregion

        /// <summary>
        /// Caption of the OK button, which the constructor fills from resources.
        /// </summary>
        public object ActionCommandContent { get; set; }

        public object CancelCommandContent { get; set; }
    }
}
