/*
 * View model for the preprocessing info dialog, which holds a front and a back tray processing
 * record and derives display values from them. It gates a Continue command on kit expiry, same-day
 * modification, matching kit IDs, matching status and at least one tray having data. On activation
 * it queries the portal for samples of both trays and sets each tray's kit status from their
 * expiration dates. Continue picks a catalog from the tray kit IDs, closes the dialog, looks up
 * that catalog's protocol and opens sample entry with portal data. New closes the dialog and scans
 * a protocol barcode for a fresh run instead. Both paths pass production-test, session and
 * prerequisite checks before navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Common;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Portal.Model;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.Instruments.Ares.ViewModels
{
    public class PreprocessingInfoViewModel : AresViewModelBase
    {

        #region Fields
        /// <summary>
        /// Front tray record. When null, every derived Front* property falls back to an empty
        /// string, null date or TrayStatus.None, and the tray counts as having no data.
        /// </summary>
        TrayProcessing _frontTrayProcessing;

        /// <summary>
        /// Back tray record, with the same null fallbacks as the front tray through the Back*
        /// properties.
        /// </summary>
        TrayProcessing _backTrayProcessing;

        /// <summary>
        /// All validity flags start true, so the Continue gate is open until
        /// CheckIfIsAllowedToContinue recomputes them.
        /// </summary>
        private bool _isDateModifiedValid = true;

        /// <summary>
        /// This class only ever lowers the availability flags to false and never raises them back
        /// to true.
        /// </summary>
        private bool _isFrontTrayDataAvailable = true;

        private bool _isBackTrayDataAvailable = true;

        private bool _isKitCompatible = true;

        private bool _isStateCompatible = true;

        private bool _isBackTrayDateValid = true;
        
        private RelayCommand _continueCommand;

        private RelayCommand _newCommand;

        /// <summary>
        /// Catalog number used to find the kit and protocol for a continued run, and used as the
        /// protocol list filter in OpenProtocols.
        /// </summary>
        private string _selectedCatalog;

        #endregion

        #region Interface

        /// <summary>
        /// Stores only the title and the scanned barcodes. The tray records are assigned through
        /// FrontTrayProcessing and BackTrayProcessing, not built from these barcodes, and portal
        /// kit data is read later, on activation.
        /// </summary>
        public PreprocessingInfoViewModel(IViewModelsNavigation navigationController,
                                        IDialogService dialogService,
                                        ManagersHelper managers,
                                        string frontTrayScannedBarcode,
                                        string backTrayScannedBarcode)
            : base(navigationController, dialogService, managers)
        {
            Validations.NotNull(managers, "managers");

            Title = Resources.PreprocesingInfoDialogTitle;
            FrontTrayBarcode = frontTrayScannedBarcode;
            BackTrayBarcode = backTrayScannedBarcode;

        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Runs on every activation after the base logic, so kit status reflects the tray
            // records assigned at that time.
            LoadPerprocessingInfo();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raises a notification only when the reference changes. The derived Front* properties
        /// read this record on each get and raise no notifications of their own.
        /// </summary>
        public TrayProcessing FrontTrayProcessing
        {
            get
            {
                return this._frontTrayProcessing;
            }
            set
            {
                if (this._frontTrayProcessing != value)
                {
                    this._frontTrayProcessing = value;
                    OnPropertyChanged("FrontTrayProcessing");
                }
            }
        }


        public TrayProcessing BackTrayProcessing
        {
            get
            {
                return this._backTrayProcessing;
            }
            set
            {
                if (this._backTrayProcessing != value)
                {
                    this._backTrayProcessing = value;
                    OnPropertyChanged("BackTrayProcessing");
                }
            }
        }

        /// <summary>
        /// These are the barcodes as scanned when the dialog opened, plain auto-properties without
        /// notification. They are handed to protocol selection and sample entry, and that page uses
        /// them for its portal sample query.
        /// </summary>
        public string FrontTrayBarcode { get; set; }

        public string BackTrayBarcode { get; set; }

        public DateTime? FrontTrayDateTimeModified
        {
            get
            {
                // Null without a record. CheckIfIsAllowedToContinue reads .Value only after a
                // non-empty barcode or the availability flag shows a record exists.
                return FrontTrayProcessing != null ? (DateTime?)FrontTrayProcessing.DateModified : null;
            }
        }

        public DateTime? BackTrayDateTimeModified
        {
            get
            {
                return BackTrayProcessing != null ? (DateTime?)BackTrayProcessing.DateModified : null;
            }
        }

        public string FrontTrayDescription
        {
            get
            {
                // Falls back to an empty string, so bindings never receive null.
                return FrontTrayProcessing?.Description ?? "";
            }
        }

        public string BackTrayDescription
        {
            get
            {
                return BackTrayProcessing?.Description ?? "";
            }
        }

        public TrayStatus FrontTrayStatus
        {
            get
            {
                // TrayStatus.None without a record, which never satisfies the LHPreprocessed
                // check.
                return FrontTrayProcessing?.Status ?? TrayStatus.None;
            }
        }

        public TrayStatus BackTrayStatus
        {
            get
            {
                return BackTrayProcessing?.Status ?? TrayStatus.None;
            }
        }

        public string FrontTrayKitId
        {
            get
            {
                // The empty-string fallback matters for the kit comparison: two trays with no kit
                // ID compare equal and count as compatible.
                return FrontTrayProcessing?.KitID ?? "";
            }
        }

        public string BackTrayKitId
        {
            get
            {
                return BackTrayProcessing?.KitID ?? "";
            }
        }

        /// <summary>
        /// Covers only the front tray's same-day check; the back tray uses IsBackTrayDateValid.
        /// </summary>
        public bool IsDateModifiedValid
        {
            get
            {
                return this._isDateModifiedValid;
            }
            set
            {
                if (this._isDateModifiedValid != value)
                {
                    this._isDateModifiedValid = value;
                    OnPropertyChanged("IsDateModifiedValid");
                }
            }
        }

        public bool IsFrontTrayDataAvailable
        {
            get
            {
                return this._isFrontTrayDataAvailable;
            }
            set
            {
                if (this._isFrontTrayDataAvailable != value)
                {
                    this._isFrontTrayDataAvailable = value;
                    OnPropertyChanged("IsFrontTrayDataAvailable");
                }
            }
        }

        public bool IsBackTrayDataAvailable
        {
            get
            {
                return this._isBackTrayDataAvailable;
            }
            set
            {
                if (this._isBackTrayDataAvailable != value)
                {
                    this._isBackTrayDataAvailable = value;
                    OnPropertyChanged("IsBackTrayDataAvailable");
                }
            }
        }

        public bool IsKitCompatible
        {
            get
            {
                return this._isKitCompatible;
            }
            set
            {
                if (this._isKitCompatible != value)
                {
                    this._isKitCompatible = value;
                    OnPropertyChanged("IsKitCompatible");
                }
            }
        }

        public bool IsStateCompatible
        {
            get
            {
                return this._isStateCompatible;
            }
            set
            {
                if (this._isStateCompatible != value)
                {
                    this._isStateCompatible = value;
                    OnPropertyChanged("IsStateCompatible");
                }
            }
        }

        public string SelectedCatalog
        {
            get
            {
                return this._selectedCatalog;
            }
            set
            {
                if (this._selectedCatalog != value)
                {
                    this._selectedCatalog = value;
                    OnPropertyChanged("SelectedCatalog");
                }
            }
        }

        public bool IsBackTrayDateValid
        {
            get
            {
                return this._isBackTrayDateValid;
            }
            set
            {
                if (this._isBackTrayDateValid != value)
                {
                    this._isBackTrayDateValid = value;
                    OnPropertyChanged("IsBackTrayDateValid");
                }
            }
        }
        #endregion

        /// <summary>
        /// Attempts to set the kit status in the tray
        /// </summary>
        /// <param name="portalSampleRecords">Sample records from the Portal</param>
        /// <param name="tray">Tray perspective of the samples</param>
        private void SetKitStatus(IEnumerable<KeyValuePair<int, SampleRecord>> portalSampleRecords, TrayProcessing tray)
        {
            // Set kit status information based on expiration dates
            if (portalSampleRecords.Where(p => p.Value.KitExpirationDate.HasValue).Any(p => p.Value.KitExpirationDate.Value < System.DateTime.Now))
            {
                // Bits are OR-ed into the existing KitStatus and none are cleared, so one tray can
                // hold several at once. For example, one expired sample plus one undated sample
                // gives Expired | Unknown.
                tray.KitStatus |= KitStatus.Expired;
            }
            // An expiration exactly equal to the current time sets neither Expired nor Valid.
            if (portalSampleRecords.Where(p => p.Value.KitExpirationDate.HasValue).Any(p => p.Value.KitExpirationDate.Value > System.DateTime.Now))
            {
                tray.KitStatus |= KitStatus.Valid;
            }
            // Any sample without an expiration date adds Unknown. An empty sample set adds no flag
            // at all.
            if (portalSampleRecords.Any(p => !p.Value.KitExpirationDate.HasValue))
            {
              tray.KitStatus |= KitStatus.Unknown;
            }
        }

    
        #region Command ContinueCommand

        public ICommand ContinueCommand
        {
            get
            {
                // Created lazily on first access and reused afterwards, so the same command
                // instance stays bound.
                if (_continueCommand == null)
                {
                    _continueCommand = new RelayCommand((p) => ExecuteContinueCommand(p), (p) => CanExecuteContinueCommand(p));
                }

                return _continueCommand;
            }
        }

        public virtual bool CanExecuteContinueCommand(object parameter)
        {
            // Querying CanExecute recomputes the flags as a side effect. Example: a front record
            // modified today, with the back record null, lowers only IsBackTrayDataAvailable. The
            // back date and compatibility flags stay true, so the result depends on front expiry
            // and date alone.
            CheckIfIsAllowedToContinue();
                
            // Expiry, same-day preprocessing, kit match, state match and at least one tray with
            // data gate the button.
            return ValidateKitExpirationDate() && IsDateModifiedValid && IsBackTrayDateValid && IsKitCompatible && IsStateCompatible  && (IsFrontTrayDataAvailable || IsBackTrayDataAvailable);
        }
            
        public virtual void ExecuteContinueCommand(object parameter)
        {
            if(!string.IsNullOrEmpty(FrontTrayKitId))
            {
                SelectedCatalog = FrontTrayKitId;
            }

            // When both trays have kit IDs, the back one wins because it is assigned last. When
            // neither has one, SelectedCatalog keeps its previous value, initially null.
            if(!string.IsNullOrEmpty(BackTrayKitId))
            {
                SelectedCatalog = BackTrayKitId;
            }
                    
            // The dialog closes before the protocol lookup, so a lookup error is shown after the
            // dialog is gone.
            DialogService.CloseCurrentDialog(true);
                    
            KitBox kitbox;
            // Returns null after showing an error when no protocol is found. isNewRun false below
            // makes sample entry load portal data.
            Protocol protocol = GetProtocolToExecute(out kitbox);
            
            if (protocol != null)
            {
                NavigateToSampleEntryPage(protocol, kitbox, false);
            }
        }
      
        #endregion

        #region Command NewCommand

        public ICommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                {
                    _newCommand = new RelayCommand((p) => ExecuteNewCommand(p), (p) => CanExecuteNewCommand(p));
                }

                return _newCommand;
            }
        }

        public virtual bool CanExecuteNewCommand(object parameter)
        {
            // Always enabled, so a fresh run can start whatever the tray checks say.
            return true;
        }

        public virtual void ExecuteNewCommand(object parameter)
        {
            DialogService.CloseCurrentDialog(true);
            // Starts a fresh run from a scanned protocol barcode. This path navigates with
            // isNewRun true, so portal samples are not loaded.
            ScanAndNavigateToSampleEntry();
        }
        #endregion

        /// <summary>
        /// Helper method for checking if is allowed to continue or not
        /// </summary>
        private void CheckIfIsAllowedToContinue()
        {
            // A missing record counts as an empty barcode. A record whose Barcode is null is not
            // equal to "" and so counts as present.
            string frontTrayBarcode = FrontTrayProcessing == null ? "" : FrontTrayProcessing.Barcode;

            string backTrayBarcode = BackTrayProcessing == null ? "" : BackTrayProcessing.Barcode;

            // Continue button is enabled if all the information is available and IsDateModifiedValid, IsKitCompatible and IsStateCompatible are true
            if (frontTrayBarcode != "" && backTrayBarcode != "")
            {
                IsDateModifiedValid = FrontTrayDateTimeModified.Value.Date == DateTime.Today;
                IsBackTrayDateValid = BackTrayDateTimeModified.Value.Date == DateTime.Today;
                // Kit IDs must match exactly, so case differences make the trays incompatible.
                IsKitCompatible = (FrontTrayKitId == BackTrayKitId);
                // Both trays must be LHPreprocessed. If either is in any other state, including
                // None, Continue is disabled.
                IsStateCompatible = (FrontTrayStatus == TrayStatus.LHPreprocessed && BackTrayStatus == TrayStatus.LHPreprocessed);
            }
            else // Continue button is enabled as long as one of the trays contains good information
            {
                // Only availability is lowered here. The compatibility flags keep their last
                // value, which is true unless a two-tray check lowered them.
                if(frontTrayBarcode == "")
                {
                    IsFrontTrayDataAvailable = false;
                }

                if(backTrayBarcode == "")
                {
                    IsBackTrayDataAvailable = false;
                }
            }

            // Example: a front tray modified at 23:00 yesterday has a Date one day before
            // DateTime.Today, so IsDateModifiedValid becomes false and Continue stays disabled.
            if (IsFrontTrayDataAvailable)
            {
                // Checks if the preprocessing was started the same day
                IsDateModifiedValid = FrontTrayDateTimeModified.Value.Date == DateTime.Today;   
            }

            if (IsBackTrayDataAvailable)
            {
                // Checks if the preprocessing was started the same day
                IsBackTrayDateValid = BackTrayDateTimeModified.Value.Date == DateTime.Today;
            }
        }

        /// <summary>
        /// Opens the protocol list for this run. Only a continued run applies SelectedCatalog as
        /// the filter. A filter of "*" is turned into null, meaning no catalog filtering, in either
        /// case.
        /// </summary>
        private void OpenProtocols(bool isNew)
        {
            SelectProtocolViewModel protocolViewModel = new SelectProtocolViewModel(NavigationController, DialogService, Managers);
            protocolViewModel.IsNewRun = isNew;

            if (!isNew)
            {
                protocolViewModel.CatalogFilter = SelectedCatalog;
            }

            if (protocolViewModel.CatalogFilter == "*")
            {
                protocolViewModel.CatalogFilter = null;
            }

            protocolViewModel.FrontTrayBarcode = FrontTrayBarcode;
            protocolViewModel.BackTrayBarcode = BackTrayBarcode;

            AresNavigationParameter parameter = new AresNavigationParameter(AresView.ProtocolListPage, NavigationType.normalView);
            parameter.ViewModel = protocolViewModel;
            parameter.FrontTrayBarcode = FrontTrayBarcode;
            parameter.BackTrayBarcode = BackTrayBarcode;
            NavigationController.NavigateTo(parameter);
        }

        bool ValidateKitExpirationDate()
        {
            // The AllowExpiredKits setup setting bypasses the check entirely.
            if (Managers.SettingsHelper.SetupSettings.AllowExpiredKits)
            {
                return true;
            }
            else
            {
                // Each present tray must pass its own check, and a missing tray counts as passing.
                return (_frontTrayProcessing?.ValidateKitExpirationDate() ?? true) &&
                       (_backTrayProcessing?.ValidateKitExpirationDate() ?? true);
            }
        }


        void LoadPerprocessingInfo()
        {
            try
            {
                // Either barcode may be null when its record is missing.
                Dictionary<int, SampleRecord> portalSamples = ApolloDB.GetSamples(_frontTrayProcessing?.Barcode, _backTrayProcessing?.Barcode);

                // Set kit status from Portal
                if (_frontTrayProcessing != null)
                {
                    // Samples keyed below 24 belong to the front tray and keys from 24 up to the
                    // back tray. For example, key 30 affects only the back tray's kit status.
                    this.SetKitStatus(portalSamples.Where((s) => s.Key < 24), _frontTrayProcessing);
                    _frontTrayProcessing.ValidateKitExpirationDate();
                }

                if (_backTrayProcessing != null)
                {
                    this.SetKitStatus(portalSamples.Where((s) => s.Key >= 24), _backTrayProcessing);
                    _backTrayProcessing.ValidateKitExpirationDate();
                }
            }
            catch (Exception)
            {
                // Any failure, including the portal query, shows one generic error. Kit status
                // bits set before the failure stay in place.
                Tools.ShowMessage(DialogService, Resources.LoadingPreprocessingInfoError, Resources.PortalName, MessageBoxImage.Error);
            }
        }

        private void NavigateToSampleEntryPage(Protocol protocol, KitBox kitBox, bool isNewRun)
        {
            // Stops without navigating when production test, session or prerequisite checks
            // refuse.
            if (!CanStartExtraction())
            {
                return;
            }

            if (protocol != null)
            {
                List<AresKit> aresKits = Storage.RetrieveObjects<AresKit>();
                AresKit kit = null; 

                // Finds the first stored kit that owns the protocol. Kits with a null or empty
                // ProtocolIDList match on ProtocolID, and the others on any ID in their list. kit
                // stays null when nothing matches.
                foreach (AresKit k in aresKits)
                {
                    if (k.ProtocolIDList == null)
                    {
                        if (protocol.ID == k.ProtocolID)
                        {
                            // already contains this protocol
                            kit = k;
                            break;
                        }
                    }
                    else if (k.ProtocolIDList.Count == 0)
                    {
                        if (protocol.ID == k.ProtocolID)
                        {
                            // already contains this protocol
                            kit = k;
                            break;
                        }

                    }
                    else
                    {
                        foreach (Guid id in k.ProtocolIDList)
                        {
                            if (protocol.ID == id)
                            {
                                // already contains this protocol
                                kit = k;
                                break;
                            }
                        }

                        // The inner break leaves only the ID loop, so this check is needed to stop
                        // scanning further kits.
                        if (kit != null)
                        {
                            break;
                        }
                    }
                }

                string sampleIdPrePopulatedValue = Settings.Default.SampleIDPrePopulatedValue;
                AresNavigationParameter parameter = new AresNavigationParameter(AresView.SampleEntryPage, NavigationType.normalView);
                parameter.ExtractionProtocolModel = new ExtractionProtocolModel(kit, protocol, kitBox, sampleIdPrePopulatedValue, 48);
                parameter.IsSampleEditingEnabled = true;
                parameter.FrontTrayBarcode = FrontTrayBarcode;
                parameter.BackTrayBarcode = BackTrayBarcode;
                int position = 1;
                
                // pre-populate the fields with the configured default values.
                foreach (var pos in parameter.ExtractionProtocolModel.ExtractionPositions)
                {
                    pos.SampleID = GetDefaultValue(Settings.Default.SampleIDPrePopulatedValue, position);
                    pos.CartridgeID = GetDefaultValue(Settings.Default.CartridgeIDPrePopulatedValue, position);
                    pos.ElutionTubeID = GetDefaultValue(Settings.Default.ElutionTubeIDPrePopulatedValue, position);
                    pos.FirstCustomScannedField = GetDefaultValue(Settings.Default.FirstCustomScannedFieldPrePopulatedValue, position);
                    pos.SecondCustomScannedField = GetDefaultValue(Settings.Default.SecondCustomScannedFieldPrePopulatedValue, position);
                    position++;
                }

                // Only a continued run with the portal enabled loads portal samples. They are
                // parsed into the model, editing is turned off, and their keys become locked
                // positions. An empty result still disables editing but locks nothing.
                if (IsPortalEnabled && !isNewRun)
                {
                    Dictionary<int, SampleRecord> portalSamples = ApolloDB.GetSamples(FrontTrayBarcode, BackTrayBarcode);
                    PortalSampleDataParser parser = new PortalSampleDataParser();
                    parser.Parse(parameter.ExtractionProtocolModel, portalSamples);
                    parameter.IsDataLoadedFromDatabase = true;
                    parameter.IsSampleEditingEnabled = false;
                    parameter.PortalData = portalSamples;

                    if (portalSamples.Count > 0)
                    {
                        parameter.LockedPositions = portalSamples.Keys.ToList();
                    }
                }

                NavigationController.NavigateTo(parameter);
            }
            
        }

        private bool CanStartExtraction()
        {
            // The outer if has no braces and governs the whole inner if. The error appears only
            // when the production test has not passed and AssertProductionTest is set.
            if (!Managers.HasProductionTestPassed)
                if (Settings.Default.AssertProductionTest)
                {
                    Tools.ShowMessage(this.DialogService, Resources.ProductionTestNoPassed, Resources.ErrorMessageTitle, MessageBoxImage.Error);
                    return false;
                }

            if (!CreateSessionIfNeeded("ExecuteStartExtraction", false, true))
            {
                return false;
            }

            if (!RunPrerequisitesIfNeeded())
            {
                return false;
            }

            // Running on battery only warns, and extraction may still start.
            if (SystemParameters.PowerLineStatus == PowerLineStatus.Offline)
            {
                string messageText = Resources.PowerWarningText;
                string okButtonText = Resources.PowerWarningOKbuttonText;
                Tools.ShowMessage(this.DialogService, messageText, Resources.Warning, MessageBoxImage.Warning, okButtonText);
            }

            return true;
        }

        private static string GetDefaultValue(string value, int position)
        {
            // Null, empty or whitespace-only settings yield an empty field.
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Example: ("CT", 12) gives "CT 12".
            return value + " " + position;
        }

        /// <summary>
        /// Gathers every pending prerequisite into one confirmation message. With none pending it
        /// returns true without asking. Declining, a failed self test, or any pending sanitization
        /// returns false. Cleanup runs without affecting the result.
        /// </summary>
        private bool RunPrerequisitesIfNeeded()
        {
            bool needsSelfTest = !Managers.HasSelfTestPassed;
            bool promptForCleanUp = Managers.PromptForCleanUp;
            bool needsSanitizationByStartup = Managers.IsSanitizationAfterExtractionPending || Managers.IsSanitizationAfterStartupPending;
            // A sanitization already in progress is detected only by the busy context's string
            // form.
            bool isRunInProgressBySanitization = (Managers.InstrumentBusyHelpContext!= null && Managers.InstrumentBusyHelpContext.ToString() == "InstrumentBusySanitization");

            StringBuilder stringReason = new StringBuilder();

            // Self test has not passed
            if (needsSelfTest)
            {
                stringReason.AppendLine(Resources.SelfTestHasNotPassed);
            }

            // Present warning if there is an unfinished run
            if (promptForCleanUp)
            {
                stringReason.AppendLine(Resources.PreviousRunInterrupted);
            }
            
            // Present warning if there are unfinished tasks in sanitization
            if (needsSanitizationByStartup)
            {
                stringReason.AppendLine(Resources.SanitizationNotCompletedAfterStartup);
            }

            if (needsSelfTest || needsSanitizationByStartup || promptForCleanUp)
            {
                string displayMessage = string.Format(Resources.CannotStartExtractionDueToWarnings, stringReason);

                if (!DialogService.ShowYesNoMessageBox(displayMessage, Resources.ExtractionProtocolTypeName, MessageBoxImage.Warning, Resources.OkButtonText, Resources.CancelButtonText, this))
                {
                    return false;
                }

                // Run self test, if needed
                if (needsSelfTest)
                {

                        // A failed self test stops here, before cleanup or sanitization run.
                        if (!RunSelfTest())
                        {
                            return false;
                        }

                }

                // Do the clean up, if needed
                if (promptForCleanUp)
                {
                    RunCleanUp(true);
                }

                // Do the sanitization, if needed
                if (needsSanitizationByStartup)
                {
                    if (!isRunInProgressBySanitization)
                    {
                        int timeToSanitizeInMinutes = this.Managers.SettingsHelper.SanitizeSettings.StartupSanitizationTimeInMinutes;
                        // The call is not awaited here, and the method returns false in either
                        // branch, so this navigation stops even after sanitization starts.
                        this.RunSanitizationAsync(timeToSanitizeInMinutes);
                    }

                    return false;
                }
                
            }

            return true;
        }

        /// <summary>
        /// Resolves a protocol from a barcode and looks it up in storage. A blank
        /// BarcodePrePopulatedValue falls back to the first command-line argument containing
        /// "-barcode", with that text removed; for example "-barcodeABC" gives "ABC". Only the
        /// first ID returned by ScanProtocolID is used.
        /// </summary>
        private Protocol ScanProtocolToExecute(out KitBox kitBox, bool showDialog)
        {
            Protocol protocol = null;

            Guid protocolID = Guid.Empty;

            kitBox = null;   

            // normal runs on production hardware
            string protocolBarcode = Settings.Default.BarcodePrePopulatedValue;

            if (String.IsNullOrEmpty(protocolBarcode))
            {
                // testing purposes
                string barcode = Environment.GetCommandLineArgs().FirstOrDefault(s => s.Contains("-barcode"));

                if (!String.IsNullOrEmpty(barcode))
                {
                    protocolBarcode = barcode.Replace("-barcode", "");
                }
            }

            protocolID = ScanProtocolID(out kitBox, protocolBarcode, null, null, showDialog).FirstOrDefault();
            // With showDialog, an empty ID means nothing was chosen and null is returned. Without
            // it, retrieval is still attempted with Guid.Empty.
            if (protocolID == Guid.Empty)
            {
                // No protocol selected to continue
                if (showDialog)
                {
                    return null;
                }
            }

            try
            {
                protocol = Storage.RetrieveObject<Protocol>(protocolID);
            }
            catch (Exception e)
            {
                // Retrieval errors are logged and shown, and the method then returns null.
                Logger.Error($"Retrieve failed. Protocol ID {protocolID}", e);
                ShowError(Resources.RetrieveProtocolErrorMessage);
            }

            return protocol;

        }

        private Protocol GetProtocolToExecute(out KitBox kitBox)
        {
            kitBox = null;

            Protocol protocol = null;

            try
            {
                // Catalog numbers are compared case-insensitively via ToUpper. With no matching
                // kit, protocolID is null and .Value throws; a null SelectedCatalog throws too.
                // Both land in the catch below.
                var protocolID = Storage.RetrieveObjects<AresKit>().Where(k => k.CatalogNumber.ToUpper() == SelectedCatalog.ToUpper()).FirstOrDefault()?.ProtocolID;
                protocol = Storage.RetrieveObject<Protocol>(protocolID.Value);
            }
            catch(Exception ex)
            {
                string displayMessage = String.Format(Resources.IncorrectCSCBarcodeErrorMessage, ex);
                ShowError(displayMessage);
            }

            // A KitBox carrying SelectedCatalog is returned even when the lookup failed and the
            // protocol is null.
            kitBox = new KitBox();
            kitBox.CatalogNumber = SelectedCatalog;

            return protocol;

        }

        public void ScanAndNavigateToSampleEntry()
        {
            KitBox kitBox;
            // showDialog true lets the scan be cancelled; nothing navigates when no protocol comes
            // back.
            Protocol protocol = ScanProtocolToExecute(out kitBox, true);

            if (protocol != null)
            {
                NavigateToSampleEntryPage(protocol, kitBox, true);
            }
        }
    }
}
