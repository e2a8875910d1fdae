namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Windows;

    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// Provides the logic required to support the MethodSetupView.
    /// </summary>
    public class MethodSetupViewModel : AresViewModelBase
    {
        private string _lotNumber;
        private string _expirationDateInput;
        private DateTime _expirationDate;
        private string _catalogNumber;

        /// <summary>
        /// Initializes a new instance of the MethodSetupViewModel class.
        /// </summary>
        /// <param name="navigationController"></param>
        /// <param name="dialogService"></param>
        /// <param name="managers"></param>
        public MethodSetupViewModel(
            IViewModelsNavigation navigationController, 
            IDialogService dialogService, 
            ManagersHelper managers, 
            string catalogNumber)
            : base(navigationController, dialogService, managers)
        {
            this.CatalogNumber = catalogNumber;
        }

        #region Public Properties
        /// <summary>
        /// Gets/Sets the LotNumber
        /// </summary>
        public string LotNumber
        {
            get
            {
                return _lotNumber;
            }

            set
            {        
                // Setting the same text again does nothing, so no lookup or message is repeated
                // for an unchanged value.
                if (_lotNumber != value)
                {
                    _lotNumber = value;

                    // Because the LotNumber text box is a simple textbox, we have to autopoulate the ExpirationDate
                    // text box here, as if the BarCode had been scanned. Load info from ScanBarCodeViewModel...
                    ScanBarCodeViewModel scanBarcode = new ScanBarCodeViewModel(this.NavigationController, this.DialogService, this.Managers);
                    // An empty or null entry skips the lookup and leaves the expiration date
                    // unchanged.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Now that we are in sync with the ScanBarcodeViewModel, simulate the scanning
                        // of the barcode by executing the command. NOTE: there is no actual barcode scan,
                        // but rather we are simply taking the text from the LotNumber textbox and using that value  
                        // to look up the KitBox from the database.
                        scanBarcode.BarCodeText = value;
                        // The lookup runs through the scan view model's command so manual entry
                        // and a real barcode scan share the same kit lookup.
                        scanBarcode.ExecuteScanBarCode(null);

                        // If no kit is found, the entered text is kept as is and the expiration
                        // date is left unchanged.
                        if (scanBarcode.KitBox != null)
                        {
                            // Check to see if the CatalogNumber matches the currently selected Method/Protocol
                            // If so, proceed. If not, display a messge and clear the lnputs
                            if (this.CatalogNumber != scanBarcode.KitBox.CatalogNumber)
                            {
                                // Show a message indicating the Barcode entered did not match the currently 
                                // selected Protocol
                                Tools.ShowMessage(
                                    this.DialogService,
                                    Resources.InvalidCatalogNumberMessge,
                                    Resources.InvalidCatalogNumberTitle,
                                    MessageBoxImage.Hand,
                                    null);
                                
                                // Clear the Lot Number
                                _lotNumber = string.Empty;

                            }
                            else
                            {
                                // Replaces the typed text with the kit's stored lot number, so the
                                // field shows the database value.
                                _lotNumber = scanBarcode.KitBox.LotNumber;
                                // Goes through the property setter so ExpirationDateInput is
                                // reformatted and its change is raised too.
                                this.ExpirationDate = scanBarcode.KitBox.ExpirationDate;
                            }                            
                        }
                    }

                    // Raised even when the field was cleared or replaced, so the text box shows
                    // the final value rather than what was typed.
                    this.OnPropertyChanged("LotNumber");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the ExpirationDateInput
        /// </summary>
        public string ExpirationDateInput
        {
            get
            {
                return _expirationDateInput;
            }

            set
            {
                if (_expirationDateInput != value)
                {
                    _expirationDateInput = value;
                    // Raises the notification for ExpirationDate, not ExpirationDateInput;
                    // ExpirationDate itself is only updated later by ParseExpirationDate.
                    this.OnPropertyChanged("ExpirationDate");
                }
            }
        }

        /// <summary>
        /// Gets the ExpireDate of the Kit.
        /// We will get the expire date of the kit either through the scan barcode or manually
        /// input by the user.
        /// </summary>
        public DateTime ExpirationDate
        {
            get
            {
                return _expirationDate;
            }

            private set
            {
                _expirationDate = value;

                // Writes the backing field directly, in the form year-month padded to two digits,
                // e.g. 2025 and 3 give "2025-03", which ParseExpirationDate accepts.
                this._expirationDateInput = string.Format(
                    "{0}-{1:00}", 
                    value.Year, 
                    value.Month); 

                this.OnPropertyChanged("ExpirationDateInput");
            }
        }

        private string CatalogNumber
        {
            get
            {
                return _catalogNumber;
            }

            set
            {
                _catalogNumber = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Indicates if the expiration date is vaild.
        /// </summary>
        /// <returns></returns>
        public bool IsExpirationDateValid()
        {
            // Besides validating, a successful parse also updates ExpirationDate and rewrites the
            // input to its normalized form.
            return ParseExpirationDate(this.ExpirationDateInput);
        }
        #endregion

        #region Privates Methods
        /// <summary>
        /// Indicate if the given expiration date is in the correct format.
        /// If in the correct format, set the the current expiration date.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private bool ParseExpirationDate(string date)
        {
            try
            {
                // Needs exactly one dash; a null input throws and falls through to the catch, so
                // it returns false.
                string[] part = date.Split('-');
                if (part.Length == 2)
                {
                    int year = int.Parse(part[0]);
                    int month = int.Parse(part[1]);

                    // The day is always the first of the month; a month outside 1 to 12 or a
                    // non-numeric part throws and returns false.
                    this.ExpirationDate = new DateTime(year, month, 1);
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        #endregion
    }
}
