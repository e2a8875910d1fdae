/*
 * Lists the extraction protocols of stored kits and starts an extraction run from one of them. On
 * activation it reads every kit, optionally limited to one catalog number, migrates kits that lack
 * a protocol ID list, and builds the Protocols list plus an _allProtocols snapshot. A typed or
 * scanned code goes through StartExtraction and FilterProtocols, which narrow the list to the kit
 * box found and keep that box in _kitBox. ExecuteRunProtocol then passes CanStartExtraction and
 * navigates to sample entry with prefilled IDs and, when the portal is used, sample data. Leaving
 * the page writes favourite flags back to storage.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Valvabex.Generics;
    using Valvabex.Instruments.Ares.Common;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Portal.Model;
    using Valvabex.Protocols;
    using Valvabex.StorageManager;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class SelectProtocolViewModel : AresViewModelBase
    {
        #region Fields        

        private RelayCommand _runProtocolCommand;
        private ObservableCollection<SortDescription> _sortOrder;
        private RelayCommand _openProtocolFromCodeCommand;
        private string _protocolCode;
        /// <summary>
        /// Kit box found by the last StartExtraction; ExecuteRunProtocol uses it when
        /// IsBarcodeScanned is set and resets it to null after every run attempt.
        /// </summary>
        private KitBox _kitBox;
        
        private bool _isBarcodeScanned;
        private string _selectedText;
        private string _catalogFilter;
        private bool _isNewRun;
        /// <summary>
        /// Snapshot of every supported protocol built at the end of OnActivated; FilterProtocols
        /// refills Protocols from it, so filtering never reads storage again.
        /// </summary>
        private List<ProtocolViewModel> _allProtocols = new List<ProtocolViewModel>();


        #endregion

        #region Constructor

        public SelectProtocolViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
        }

        #endregion

        public ObservableCollection<ProtocolViewModel> Protocols { get; private set; } = new ObservableCollection<ProtocolViewModel>();

        #region Methods      

        protected override void OnActivated()
        {
            // Protocols is not cleared here; it starts empty because OnDeactivated clears it after
            // saving favourites.
            var allKits = this.Storage.RetrieveObjects<Valvabex.Instruments.Ares.AresKit>();
            // The enumerated protocols are looked up by ID with ContainsKey below, so a kit that
            // references a protocol no longer stored is skipped without a failed read.
            var protocolIds = this.Storage.Enumerate<Valvabex.Protocols.Protocol>();
            foreach (var kit in allKits)
            {
                // An empty filter accepts every kit; otherwise the catalog number must equal the
                // filter ignoring case.
                if (string.IsNullOrEmpty(this.CatalogFilter) || string.Compare(kit.CatalogNumber, this.CatalogFilter, true) == 0)
                {
                    //backward compatibility...
                    if (kit.ProtocolIDList == null)
                    {
                        // Older kits carry only the single ProtocolID; it is moved into a new
                        // list, the kit is stored again and the change is audited, so the
                        // migration runs once per kit.
                        kit.ProtocolIDList = new List<Guid>();
                        kit.ProtocolIDList.Add(kit.ProtocolID);
                        this.Storage.StoreObject(kit, this.Managers.InstallID, kit.Name);
                        this.CreateAuditRecord(Resources.UpdateKit, kit.CatalogNumber);
                    }

                    if (kit.ProtocolIDList.Count == 0)
                    {
                        // An empty list gets the same treatment, so every kit lists at least its
                        // single ProtocolID after this point.
                        kit.ProtocolIDList.Add(kit.ProtocolID);
                        this.Storage.StoreObject(kit, this.Managers.InstallID, kit.Name);
                        this.CreateAuditRecord(Resources.UpdateKit, kit.CatalogNumber);
                    }

                    foreach (var protocolId in kit.ProtocolIDList)
                    {
                        try
                        {
                            if (!protocolIds.ContainsKey(protocolId))
                            {
                                continue;
                            }

                            var protocol = this.Storage.RetrieveObject<Valvabex.Protocols.Protocol>(protocolId);
                            // Protocols this page does not support are left out of both Protocols
                            // and the _allProtocols snapshot.
                            if (this.Supports(protocol))
                            {
                                var protocolViewModel = new ProtocolViewModel(protocol, kit, this);
                                // The favourite mark comes from the stored attribute flags;
                                // SaveFavouriteProtocols writes it back on deactivation.
                                protocolViewModel.IsFavourite = (protocol.Attributes & ProtocolAttributes.Favorite) == ProtocolAttributes.Favorite;

                                this.Protocols.Add(protocolViewModel);
                            }
                        }
                        catch
                        {
                            // Ignore protocol deserialization errors
                        }
                    }
                }
            }

            // The snapshot is rebuilt on each activation so FilterProtocols always draws from the
            // protocols loaded this time.
            _allProtocols.Clear();
            if (this.Protocols?.Count > 0)
            {
                _allProtocols.AddRange(this.Protocols);
            }

            // The resource text is a format string whose placeholder receives the number of listed
            // protocols.
            Title = string.Format(Resources.MethodsPageTitle, Protocols.Count);
            ProtocolCode = "";

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            // Favourites are saved before the list is cleared because SaveFavouriteProtocols
            // iterates Protocols; with the order reversed nothing would be saved.
            this.SaveFavouriteProtocols();

            base.OnDeactivated();
            this.Protocols.Clear();
        }

        protected override void OnKeyboardInput(string propertyName, string input)
        {
            base.OnKeyboardInput(propertyName, input);

            // A scanned barcode arrives as keyboard input and runs the same path as the open-code
            // command; the scanned text itself is passed and used as the code.
            if (propertyName == "Barcode")
            {
                this.ExecuteOpenProtocol(input);
            }
        }
        #endregion
        /// <summary>
        /// Created lazily once: favourites first, then by name, then by kit catalog number, for the
        /// view to bind its sorting to.
        /// </summary>
        public ObservableCollection<SortDescription> SortOrder
        {
            get
            {
                if (_sortOrder == null)
                {
                    _sortOrder = new ObservableCollection<SortDescription>();
                    _sortOrder.Add(new SortDescription("IsFavourite", ListSortDirection.Descending));
                    _sortOrder.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    _sortOrder.Add(new SortDescription("ProtocolKitCatalogNumber", ListSortDirection.Ascending));
                }
                return _sortOrder;
            }
        }

        public string ProtocolCode
        {
            get { return this._protocolCode; }
            set
            {
                if (this._protocolCode != value)
                {
                    this._protocolCode = value;
                    this.OnPropertyChanged("ProtocolCode");
                }
            }
        }

        /// <summary>
        /// No change notification is raised; the flag tells ExecuteRunProtocol that a scan already
        /// picked a protocol, so it can go straight to sample entry with _kitBox.
        /// </summary>
        public bool IsBarcodeScanned
        {
            get { return _isBarcodeScanned; }
            set
            {
                _isBarcodeScanned = value;
            }
        }

        public string SelectedText
        {
            get { return _selectedText; }
            set
            {
                if (this._selectedText != value)
                {
                    _selectedText = value;
                    this.OnPropertyChanged("SelectedText");
                }
            }
        }

        public string CatalogFilter
        {
            get { return this._catalogFilter; }
            set
            {
                if (this._catalogFilter != value)
                {
                    this._catalogFilter = value;
                    this.OnPropertyChanged("CatalogFilter");
                }
            }
        }

        public bool IsNewRun
        {
            get { return this._isNewRun; }
            set
            {
                if (this._isNewRun != value)
                {
                    this._isNewRun = value;
                    this.OnPropertyChanged("IsNewRun");
                }
            }
        }

        /// <summary>
        /// The tray barcodes are passed on to sample entry and used to query portal samples in
        /// NavigateToSampleEntryPage.
        /// </summary>
        public string FrontTrayBarcode { get; set; }

        public string BackTrayBarcode { get; set; }

        public void StartExtraction(string barcode)
        {
            // The kit box found is written straight into _kitBox, which later runs of the protocol
            // depend on.
            this.FilterProtocols(barcode, out _kitBox);
        }

        /// <summary>
        /// Collects every pending warning into one dialog. Declining returns false. A failed
        /// self-test returns false. Clean-up runs without its result being checked. Pending
        /// sanitization is started asynchronously and returns false, so extraction does not start
        /// now. Example: only an interrupted previous run pending gives one warning line, clean-up
        /// runs, and the result is true.
        /// </summary>
        private bool RunPrerequisitesIfNeeded()
        {
            var hasNotPassed = !this.Managers.HasSelfTestPassed;
            var prompt = this.Managers.PromptForCleanUp;
            var needsSanitization = this.Managers.IsSanitizationAfterExtractionPending
                || this.Managers.IsSanitizationAfterStartupPending;
            
            var warnings = new System.Text.StringBuilder();

            if (hasNotPassed)
            {
                warnings.AppendLine(Resources.SelfTestHasNotPassed);
            }

            if (prompt)
            {
                warnings.AppendLine(Resources.PreviousRunInterrupted);
            }

            if (needsSanitization)
            {
                warnings.AppendLine(Resources.SanitizationNotCompletedAfterStartup);
            }

            if (hasNotPassed || needsSanitization || prompt)
            {
                var dialogMessage = string.Format(Resources.CannotStartExtractionDueToWarnings, warnings);

                var response = this.DialogService.ShowYesNoMessageBox(
                    dialogMessage,
                    Resources.ExtractionProtocolTypeName,
                    MessageBoxImage.Exclamation,
                    Resources.OkButtonText,
                    Resources.CancelButtonText, this);

                if (!response)
                {
                    return false;
                }

                if (hasNotPassed && !this.RunSelfTest(false))
                {
                    return false;
                }

                if (prompt)
                {
                    this.RunCleanUp(true, false);
                }

                if (needsSanitization)
                {
                    var time = this.Managers.SettingsHelper.SanitizeSettings.StartupSanitizationTimeInMinutes;

                    this.RunSanitizationAsync(time);

                    return false;
                }
            }

            return true;
        }

        private void NavigateToSampleEntryPage(Valvabex.Protocols.Protocol protocol, KitBox kitBox)
        {
            if (!this.CanStartExtraction())
            {
                return;
            }

            // A null protocol leads to no navigation even after all the prerequisite checks and
            // dialogs have passed.
            if (protocol != null)
            {
                // Fetch kit that contains the protocol. It was created this way to avoid multiple
                // calls to the database
                var kits = this.Storage.RetrieveObjects<AresKit>();
                AresKit kit = null;                       
                // The first kit that references the protocol wins. Kits without a list match on
                // ProtocolID. Kits with an empty list also match on ProtocolID, and their list
                // loop then does nothing. If no kit matches, kit stays null and is passed on as
                // such.
                foreach (var ks in kits)
                {
                    //backward compatibility
                    if (ks.ProtocolIDList == null)
                    {
                        if (protocol.ID == ks.ProtocolID)
                        {
                            kit = ks;
                            break;
                        }

                        continue;
                    }

                    if (ks.ProtocolIDList.Count == 0)
                    {
                        if (protocol.ID == ks.ProtocolID)
                        {
                            kit = ks;
                            break;
                        }
                    }

                    foreach (var protocolId in ks.ProtocolIDList)
                    {
                        if (protocol.ID == protocolId)
                        {
                            kit = ks;
                            break;
                        }
                    }                                                        

                    if (kit != null)
                    {
                        break;
                    }
                }                               

                string defaultSampleId = Settings.Default.SampleIDPrePopulatedValue;
                AresNavigationParameter aresNavigationParameter = new AresNavigationParameter(AresView.SampleEntryPage, NavigationType.Next)
                {
                    ExtractionProtocolModel = new ExtractionProtocolModel(kit, protocol, kitBox, defaultSampleId, 48),
                    IsSampleEditingEnabled = true,
                    FrontTrayBarcode = this.FrontTrayBarcode,
                    BackTrayBarcode = this.BackTrayBarcode
                };

                // Pre-populate IDs with defaults
                int i = 1;
                // Positions are numbered from 1 in model order, so a prefix "S" yields "S 1", "S
                // 2", and so on for each ID field; a blank setting leaves that field empty.
                foreach (var pos in aresNavigationParameter.ExtractionProtocolModel.ExtractionPositions)
                {
                    pos.SampleID = GetDefaultValue(Settings.Default.SampleIDPrePopulatedValue, i);
                    pos.CartridgeID = GetDefaultValue(Settings.Default.CartridgeIDPrePopulatedValue, i);
                    pos.ElutionTubeID = GetDefaultValue(Settings.Default.ElutionTubeIDPrePopulatedValue, i);
                    pos.FirstCustomScannedField = GetDefaultValue(Settings.Default.FirstCustomScannedFieldPrePopulatedValue, i);
                    pos.SecondCustomScannedField = GetDefaultValue(Settings.Default.SecondCustomScannedFieldPrePopulatedValue, i);

                    ++i;
                }

                // Portal data is loaded only for a portal-enabled instrument on a run that is not
                // marked new. The parsed samples then replace manual entry: editing is turned off,
                // and positions present in the sample data are locked.
                if (this.IsPortalEnabled && !this.IsNewRun)
                {
                    var samples = ApolloDB.GetSamples(this.FrontTrayBarcode, this.BackTrayBarcode);

                    var parser = new PortalSampleDataParser();
                    parser.Parse(aresNavigationParameter.ExtractionProtocolModel, samples);

                    aresNavigationParameter.IsDataLoadedFromDatabase = true;
                    aresNavigationParameter.IsSampleEditingEnabled = false;
                    aresNavigationParameter.PortalData = samples;

                    if (samples.Count > 0)
                    {
                        aresNavigationParameter.LockedPositions = samples.Keys.ToList();
                    }
                }

                this.NavigationController.NavigateTo(aresNavigationParameter);
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: production test (only when the
        /// setting asserts it), session creation, then prerequisites. Running on battery only shows
        /// a warning and does not block the start.
        /// </summary>
        private bool CanStartExtraction()
        {
            if (!Managers.HasProductionTestPassed && Settings.Default.AssertProductionTest)
            {
                Tools.ShowMessage(this.DialogService, Resources.ProductionTestNoPassed, Resources.ErrorMessageTitle, MessageBoxImage.Error);
                return false;
            }

            if (!this.CreateSessionIfNeeded("ExecuteStartExtraction", false))
            {
                return false;
            }

            if (!this.RunPrerequisitesIfNeeded())
            {
                return false;
            }

            if (SystemParameters.PowerLineStatus == PowerLineStatus.Offline)
            {
                var messageText = Resources.PowerWarningText;
                var okButtonText = Resources.PowerWarningOKbuttonText;
                Tools.ShowMessage(this.DialogService, messageText, Resources.Warning, MessageBoxImage.Warning, okButtonText);
            }

            return true;
        }

        /// <summary>
        /// Example: value "EL" at position 3 gives "EL 3"; null, empty or whitespace gives an empty
        /// string.
        /// </summary>
        private static string GetDefaultValue(string value, int position)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            return value + " " + position;
        }

        /// <summary>
        /// Clears every selection when the scan yields no IDs. Otherwise it prefers the first
        /// favourite protocol for the scanned catalog number if its ID is among the matches.
        /// Failing that, it takes the first match ID, in scan order, that has a listed protocol
        /// with that catalog number. In both cases it marks the selection as scanned.
        /// </summary>
        private void SelectProtocolToExecute(string barcode, out KitBox kitBox)
        {
            List<Guid> matchIDs = this.ScanProtocolID(out kitBox, barcode, null, null);

            if (kitBox == null)
            {
                return;
            }

            string kitCatalogNumber = kitBox.CatalogNumber;

            if (matchIDs.Count == 0)
            {
                foreach (var protocolViewModel in Protocols)
                {
                    protocolViewModel.IsSelected = false;
                }

                return;
            }

            ProtocolViewModel selectedProtocol = null;

            // If there is a match between scanned IDs and favourite protocols
            // the favourite is selected
            ProtocolViewModel favoriteProtocol = Protocols.Where(p => p.ProtocolKitCatalogNumber == kitCatalogNumber && p.IsFavourite).FirstOrDefault();

            if ((favoriteProtocol != null) && matchIDs.Exists(p => favoriteProtocol.ID == p))
            {
                selectedProtocol = favoriteProtocol;

                selectedProtocol.IsSelected = true;
                IsBarcodeScanned = true;
            }

            if (selectedProtocol == null)
            {
                foreach (var protocolID in matchIDs)
                {
                    selectedProtocol = Protocols.Where(p => p.ProtocolKitCatalogNumber == kitCatalogNumber
                                                            && p.ID == protocolID)
                                                .FirstOrDefault();


                    if (selectedProtocol != null)
                    {
                        selectedProtocol.IsSelected = true;
                        IsBarcodeScanned = true;

                        break;
                    }
                }
            }
        }

        private void FilterProtocols(string barcode, out KitBox kitBox)
        {
            // Clearing first means that a scan which finds no kit or no matching IDs leaves the
            // visible list empty.
            this.Protocols.Clear();
            if (string.IsNullOrEmpty(barcode))
            {
                // An empty code restores the full snapshot with nothing selected and forgets any
                // kit box.
                foreach (var p in _allProtocols)
                {
                    p.IsSelected = false;
                    this.Protocols.Add(p);
                }

                kitBox = null;
                return;
            }

            var matchIDs = this.ScanProtocolID(out kitBox, barcode, null, null);

            if(kitBox == null || matchIDs.Count == 0)
            {
                return;
            }


            // The listed protocols are those whose kit catalog number equals the scanned box's,
            // compared through ToUpper; the matched IDs only decide whether anything is shown.
            string kitCatalogNumber = kitBox.CatalogNumber.ToUpper();
            var list = _allProtocols.Where(p => !string.IsNullOrEmpty(p.ProtocolKitCatalogNumber)
                                                 && p.ProtocolKitCatalogNumber.ToUpper() == kitCatalogNumber)
                                    .ToList();

            foreach (var protocol in list)
            {
                this.Protocols.Add(protocol);
            }

            // A single candidate is selected automatically and flagged as scanned, so running it
            // uses the scanned kit box.
            if (this.Protocols.Count == 1)
            {
                this.IsBarcodeScanned = this.Protocols[0].IsSelected = true;
            }
        }

        private bool IsProtocolFavourite(IStoredID storedID)
        {
            return storedID.IsAttribute(ProtocolAttributes.Favorite);
        }

        /// <summary>
        /// Uses its own storage client on the managers' volume. Each listed protocol is re-read,
        /// its Favorite flag is set or cleared from the view model, and it is stored again with the
        /// attributes also written as an integer tag. Any exception is swallowed, so leaving the
        /// page never fails here.
        /// </summary>
        private void SaveFavouriteProtocols()
        {
            try
            {
                StorageManager.Client storage = new StorageManager.Client(this.Managers.VolumeName);
                storage.Connect();

                // Add tags to favourite protocols
                foreach (var protocolViewModel in Protocols)
                {
                    StoredItem item = new StoredItem();
                    storage.Retrieve(protocolViewModel.ID, out item);

                    Valvabex.Protocols.Protocol protocol = item.As<Valvabex.Protocols.Protocol>();

                    if (protocolViewModel.IsFavourite)
                    {
                        protocol.Attributes |= ProtocolAttributes.Favorite;
                    }
                    else
                    {
                        protocol.Attributes &= ~ProtocolAttributes.Favorite;
                    }

                    item.UpdateData(protocol);
                    item.Tags.AddAsParameter("Attributes", (int)protocol.Attributes);

                    storage.Store(item);
                }

                storage.Disconnect();
            }
            catch
            {
                // no action needed
            }
        }

        /// <summary>
        /// Accepts two dash-separated integers, year then month, and returns the first day of that
        /// month. Any other token count gives false with expirationDate unchanged. Non-numeric
        /// parts or an out-of-range month throw and are caught as false.
        /// </summary>
        private bool ParseExpirationDate(string date, ref DateTime expirationDate)
        {
            try
            {
                var tokens = date.Split('-');
                if (tokens.Length == 2)
                {
                    int year = Int32.Parse(tokens[0]);
                    int month = Int32.Parse(tokens[1]);

                    expirationDate = new DateTime(year, month, 1);

                    return true;
                }
            }
            catch
            {
                return false;

            }

            return false;
        }
        #region Run Protocol command

        /// <summary>
        /// Gets the command that runs the selected extraction protocol.
        /// </summary>
        public ICommand RunProtocolCommand
        {
            get
            {
                if (_runProtocolCommand == null)
                {
                    _runProtocolCommand = new RelayCommand(p => ExecuteRunProtocol(p),
                        p => CanExecuteRunProtocol(p));
                }
                return _runProtocolCommand;
            }
        }

        public virtual bool CanExecuteRunProtocol(object parameter)
        {
            // Runs only for a Protocol or a ProtocolViewModel and only while the instrument is
            // idle.
            return (parameter is Protocol || parameter is ProtocolViewModel)
                && !Managers.IsInstrumentBusy;
        }

        public void ExecuteRunProtocol(object parameter)
        {
            try
            {
                Protocol protocol = parameter as Protocol;
                ProtocolViewModel protocolViewModel = parameter as ProtocolViewModel;

                // A view model parameter carries just the ID, so the full protocol is read from
                // storage.
                if (protocol == null)
                {
                    protocol = Storage.RetrieveItem(protocolViewModel.ID).As<Valvabex.Protocols.Protocol>();
                }

                // After a scan selected the protocol, the remembered kit box is used as is, with
                // no further scan or expiration check, and the scan state is reset for the next
                // run.
                if (this.IsBarcodeScanned)
                {
                    NavigateToSampleEntryPage(protocol, _kitBox);
                    IsBarcodeScanned = false;
                    _kitBox = null;
                    return;
                }

                // A settings view model is built only to read whether lot-number scanning is
                // enabled.
                SampleEntrySettingsViewModel settings = new SampleEntrySettingsViewModel(NavigationController, this.DialogService, this.Managers);
                var checkForLotNumber = this.IsPortalEnabled && !this.IsNewRun;

                // Lot numbers are scanned only when the setting is on and portal data will not be
                // loaded, i.e. the portal is off or the run is new.
                if (settings.LotNumber && !checkForLotNumber)
                {                    
                    KitBox kitBox = null;
                    Guid matchID = Guid.Empty;
                    // The scan is limited to this protocol's catalog number and name; the first
                    // non-empty matching ID decides whether the run goes ahead.
                    List<Guid> matchIDList = this.ScanProtocolID(out kitBox, "", protocolViewModel.ProtocolKitCatalogNumber, protocol.Name, true);
                    matchID = matchIDList.Where(id => id != Guid.Empty).FirstOrDefault();

                    // Nothing to run if the scanned id is not stored in database
                    if (matchID == Guid.Empty)
                    {
                        _kitBox = null;
                        return;
                    }

                    // Check kit expiration
                    if (kitBox.ExpirationDate == DateTime.MinValue || CheckExpirationDate(kitBox.ExpirationDate))
                    {
                        NavigateToSampleEntryPage(protocol, kitBox);
                    }                   
                }
                else
                {
                    // do not scan the ProtocolID
                    KitBox kitBox = new KitBox();
                    kitBox.CatalogNumber = protocolViewModel.ProtocolKitCatalogNumber;

                    NavigateToSampleEntryPage(protocol, kitBox);
                }

                _kitBox = null;
            }
            catch (Exception ex)
            {
                this.ShowError(Resources.SelectProtocolCannotStartMessage, ex, Resources.ExtractionTitleText);
            }
        }
              
        #endregion                
        #region Open protocol command

        /// <summary>
        /// Gets the command that opens the protocols matching the entered code.
        /// </summary>
        public ICommand OpenProtocolFromCodeCommand
        {
            get
            {
                if (_openProtocolFromCodeCommand == null)
                {
                    _openProtocolFromCodeCommand = new RelayCommand(p => ExecuteOpenProtocol(p),
                        p => CanExecuteOpenProtocol(p));
                }
                return _openProtocolFromCodeCommand;
            }
        }

        public virtual bool CanExecuteOpenProtocol(object parameter)
        {
            return true;
        }
        public virtual void ExecuteOpenProtocol(object parameter)
        {
            // A non-empty string parameter, such as a scanned barcode from OnKeyboardInput, wins
            // over the typed ProtocolCode.
            string inputCode = string.IsNullOrEmpty(parameter as string) ? ProtocolCode : (string)parameter;

            try
            {
                StartExtraction(inputCode);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.CannotOpenAProtocolText, inputCode);
                ShowError(errorMessage, ex);
            }

            // Clearing first makes the next assignment raise a change notification even when the
            // same code is entered twice, since the setter only notifies on a new value; the code
            // entry box is emptied as well.
            this.SelectedText = ProtocolCode = "";
            this.SelectedText = inputCode;
        }
        
        #endregion
    }
}
