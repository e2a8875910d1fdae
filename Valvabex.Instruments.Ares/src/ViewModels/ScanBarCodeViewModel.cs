/*
 * View model for a barcode-entry dialog. Its text starts from a stored setting, and the scan
 * command turns that text into a KitBox through KitBox.TryParseBarcode, which the caller then
 * reads from the KitBox property. The same scan command serves as the dialog's action command. An
 * empty entry is accepted only when AllowEmptyBarcode is set, and it yields a blank KitBox.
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

    public class ScanBarCodeViewModel : AresViewModelBase, IDialogCommands
    {
        private string _barCodeText;
        private RelayCommand _scanBarCodeCommand;

        public ScanBarCodeViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            // ==================== Argument Validation / Unwrapping =====================
            Validations.NotNull(managers, "managers");
            // ===========================================================================
            {
                // The field is set directly, so no change notification is raised during
                // construction.
                _barCodeText = Properties.Settings.Default.BarcodePrePopulatedValue;
                Title = Valvabex.Instruments.Ares.Properties.Resources.ScanBarcodeDialogTitle;
            }
        }

        protected override void OpenKeyboard(object parameter)
        {
            var barcode = BarCodeText;
            base.OpenKeyboard(parameter);

            // Selecting the whole text lets a new scan or typed entry replace the old one instead
            // of being appended to it.
            var textBox = parameter as KbdTextBox;
            if(textBox != null)
                textBox.SelectAll();
        }

        /// <summary>
        /// When true, an empty or null BarCodeText passes validation and produces a blank KitBox
        /// instead of a parse.
        /// </summary>
        public bool AllowEmptyBarcode { get; set; }
        public string BarCodeText
        {
            get
            {
                return _barCodeText;
            }
            set
            {
                // Notification fires only on a real change, so setting the same text again does
                // not refresh bindings.
                if(this._barCodeText != value)
                {
                    this._barCodeText = value;
                    this.OnPropertyChanged("BarCodeText");
                }
            }
        }

        /// <summary>
        /// Set only by ExecuteScanBarCode, so it stays null until a scan has been executed.
        /// </summary>
        public KitBox KitBox { get; private set; }

        public ICommand ScanBarCodeCommand
        {
            get
            {
                // Created on first access and then reused, so every binding shares one command
                // instance.
                if(_scanBarCodeCommand == null)
                {
                    _scanBarCodeCommand = new RelayCommand(p => { ExecuteScanBarCode(p); }
                                                         , p => { return CanExecuteScanBarCode(p); }
                                                          );
                }

                return _scanBarCodeCommand;
            }
        }

        public virtual bool CanExecuteScanBarCode(object parameter)
        {
            // UI Command verifies to help update UI state based on input
            if(AllowEmptyBarcode && string.IsNullOrEmpty(BarCodeText))
                return true;

            KitBox _;
            // The parsed box is discarded here; this check only decides whether the button is
            // enabled.
            return KitBox.TryParseBarcode(BarCodeText, out _);
        }

        public virtual void ExecuteScanBarCode(object parameter)
        {
            KitBox kitBox;
            if(AllowEmptyBarcode && string.IsNullOrEmpty(BarCodeText))
            {
                // An empty entry gives a default KitBox whose ExpirationDate is DateTime.MinValue,
                // which marks it as having no real date.
                kitBox = new KitBox();
                kitBox.ExpirationDate = DateTime.MinValue;
            }
            else
            {
                KitBox.TryParseBarcode(BarCodeText, out kitBox);
            }

            // Whatever TryParseBarcode produced in its out parameter is stored here.
            KitBox = kitBox;
        }

        public ICommand ActionCommand
        {
            get
            {
                // The dialog's action button reuses the scan command, so pressing it parses the
                // barcode.
                return this.ScanBarCodeCommand;
            }
        }

        public object ActionCommandContent
        {
            get
            {
                return null;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return null;
            }
        }

        public object CancelCommandContent
        {
            get
            {
                return null;
            }
        }
    }
}
