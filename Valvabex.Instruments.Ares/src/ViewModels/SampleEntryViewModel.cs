using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Authentication;
using System.Windows;
using System.Windows.Input;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Generics.Business;
using Valvabex.UI.Controls;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.Protocols;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.UI.ViewModels;
using Valvabex.StorageManager.Contracts;

#pragma warning disable 1591
namespace Valvabex.Instruments.Ares.ViewModels
{
    using Valvabex.UI.Controls;
    using Valvabex.Portal;
    using Valvabex.Portal.Model;
    using Valvabex.Products;
    using Valvabex.Security;
    using Valvabex.Security.Accounts;

    /// <summary>
    /// Input errors reach the view through the IDataErrorInfo indexer, which routes to the same
    /// per-field validators that ValidateDataEntry runs for each selected item. For a single input
    /// the validator reads the *Input property; for an item it reads the item's own field.
    /// </summary>
    public class SampleEntryViewModel : AresViewModelBase, IInputValidation, IDataErrorInfo
    {
        /// <summary>
        /// Parameter value for ExecuteStartExtraction that makes the run take its positions from
        /// the vision system instead of the user's selection; OnActivated sends it to start
        /// automatic detection.
        /// </summary>
        private const string AutoDetectCartridgesMode = "auto-detect";
        /// <summary>
        /// Placeholder shown in the lot box when the items being edited carry different lots;
        /// ValidateLotInput treats it as "mixed", not as a real lot number.
        /// </summary>
        private const string LotMultiSelectionDisplayValue = "-";
        /// <summary>
        /// Positions per tray page: ActivePage shows positions 1 to 24 on page 0 and 25 to 48 on
        /// page 1, and CanExecuteStartExtraction splits front and back tray errors at the same
        /// count.
        /// </summary>
        private const int PageSize = 24;

        /// <summary>
        /// Source of the detected-position strings and deck-presence flags used by all vision
        /// checks; it is created once in the constructor and kept for the life of this view model.
        /// </summary>
        readonly AresVisionSystemViewModel _visionSystem;

        ObservableCollection<CartridgeItem> _cartridgeItems;
        ObservableCollection<CartridgeItem> _selectedItems;
        CartridgeItem _editingItem;
        CartridgeItem _lastUpdatedItem;

        /// <summary>
        /// Items whose IsEditing flag is set, rebuilt by UpdateEditingItems. One entry means all
        /// fields of that item are edited; two or more means only the lot is applied to all of
        /// them.
        /// </summary>
        ObservableCollection<CartridgeItem> _editingItems;
        bool _hasMultiSelection;
        bool _hasSingleSelection;
        bool _hasSelection;
        bool _hasEdits;
        bool _quantusDataReceivedFlag;
        bool _isSelectionBusy;

        /// <summary>
        /// Text of the input boxes. With one editing item they mirror its fields; with several,
        /// ValidateAndApplyInput copies only the lot to each item.
        /// </summary>
        string _cartridgeInput;
        string _sampleInput;
        string _lotInput;
        string _elutionInput;
        string _concentrationInput;
        string _firstCustomScannedFieldInput;
        string _secondCustomScannedFieldInput;

        /// <summary>
        /// Report being quantitated. StartQuantusMeasurement sets it, UpdateQuantitations appends
        /// to its Quantitations and ExecuteSaveQuantitation stores and exports it.
        /// </summary>
        ExtractionRunReport _generatedReport;
        string _instructionsText;
        string _lotInputSelectedText;

        SampleEntrySettingsViewModel _sampleEntrySettings;
        /// <summary>
        /// Sample entry is the starting state; any other state switches the screen to concentration
        /// entry for a finished run.
        /// </summary>
        SampleEntryViewState _state = SampleEntryViewState.EnteringSamples;


        RelayCommand _moveToNextItemCommand;
        RelayCommand _moveToPreviousItemCommand;
        RelayCommand _openScanBarcodeDialogCommand;
        RelayCommand _showInputErrorCommand;
        RelayCommand _viewReportCommand;
        RelayCommand _clearQuantusDataCommand;
        RelayCommand _activatePageCommand;
        RelayCommand _selectCartridgeCommand;
        ICommand _startExtractionCommand;
        RelayCommand _saveQuantitationCommand;
        RelayCommand _addRemoveSampleCommand;

        /// <summary>
        /// InitializeCartridgeItems builds items from the model when it is set and falls back to
        /// the report only when the model is null.
        /// </summary>
        ExtractionProtocolModel _extractionModel;
        ExtractionRunReport _extractionReport;
        /// <summary>
        /// Set while UpdateInputFields writes the input boxes, so the setters' calls to
        /// ValidateAndApplyInput return at once instead of copying those values back into the
        /// items.
        /// </summary>
        bool _doNotUpdateEditingItems;
        /// <summary>
        /// True when the user chose to continue a partly finished quantitation; UpdateQuantitations
        /// then prefills kit and standard from the last Quantitation and replaces it instead of
        /// adding a new one.
        /// </summary>
        bool _editExistingQuantitation;
        /// <summary>
        /// True only while StartQuantusMeasurement restores saved quantitation data, so
        /// Item_PropertyChanged does not mark each restored item as the last updated one.
        /// </summary>
        bool _isLoadingExistingQuantitation;

        /// <summary>
        /// CartridgeItem property names whose change counts as a user edit; Item_PropertyChanged
        /// sets HasEdits when any of them changes, which later drives the unsaved-entry prompt in
        /// CanDeactivate.
        /// </summary>
        string[] _editableProperties = new string[] { "Cartridge", "Elution", "FirstCustomScannedField", "SecondCustomScannedField", "Sample", "Lot" };

        public SampleEntryViewModel(
            IViewModelsNavigation navigationController,
            IDialogService dialogService,
            ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Generics.Validations.NotNull(managers, "managers");

            // The vision view model gets the same navigation, dialog and manager services as this
            // one.
            _visionSystem = new AresVisionSystemViewModel(navigationController, dialogService, managers);
        }



        /// <summary>
        /// Sets up the screen according to State: sample entry and extraction measuring rebuild the
        /// items from the model, report measuring rebuilds them from the report and starts
        /// concentration entry. It then fills sample numbers, subscribes to Quantus data and picks
        /// the starting tray page.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            // A new settings object is created on each activation, so the field requirements and
            // the column count follow the settings at that moment.
            this.SampleEntrySettings = new SampleEntrySettingsViewModel(NavigationController, DialogService, this.Managers);

            // Seven or more input fields are laid out in three columns, fewer get one column per
            // field: 4 fields give 4 columns, 8 fields give 3.
            int fieldCount = this.SampleEntrySettings.InputFieldsCount;
            if (fieldCount >= 7)
            {
                InputColumnsCount = 3;
            }
            else
            {
                InputColumnsCount = fieldCount;
            }

            if (State == SampleEntryViewState.EnteringSamples)
            {
                InstructionsText = Resources.PressOnNumberToEdit;
            }
            if (State == SampleEntryViewState.EnteringSamples ||
                State == SampleEntryViewState.MeasuringExtraction)
            {
                // UpdateFromModel sets the title and rebuilds the items from the model before
                // _isNew inspects it.
                UpdateFromModel();
                // _isNew is true only when no position of the model is in use;
                // ExecuteStartExtraction uses it for the PortalTest flag.
                _isNew = Model.ExtractionPositions.All(p => !p.IsInUse);
            }
            else if (State == SampleEntryViewState.MeasuringReport)
            {
                InitializeCartridgeItems();
                // The second argument makes StartQuantusMeasurement rebuild the items from the
                // report, which replaces those built just before.
                StartQuantusMeasurement(Report, true);
            }

            // Without a required sample ID field, empty sample names are filled with generated
            // numbers so every position still has an identifier.
            if (!this.SampleEntrySettings.SampleID)
            {
                InitializeAutoSampleIDs();
            }

            // The handler is removed in OnDeactivated; QuantusDataReceived itself ignores data
            // while samples are being entered.
            Managers.QuantusHelper.QuantusDataReceived += QuantusDataReceived;

            if (State == SampleEntryViewState.EnteringSamples)
            {
                // With the portal on and no front tray barcode, the screen starts on the back tray
                // page.
                if (IsPortalEnabled && string.IsNullOrEmpty(FrontTrayBarcode))
                {
                    PageIndex = 1;
                }
                VisionSystemSettings vs = Managers.SettingsHelper.VisionSystemSettings;
                // Automatic detection starts only without the portal, without a required sample
                // ID, with the vision system allowed, with no detection result yet and with idle
                // hardware; the parameter makes the run accept detected positions.
                if (!IsPortalEnabled && !this.SampleEntrySettings.SampleID && vs.AllowVisionSystem && string.IsNullOrEmpty(DetectedCartrigePositions) && !HardwareIsBusy)
                {
                    ExecuteStartExtraction(AutoDetectCartridgesMode);
                }
            }
            else if (CartridgeItems.Where(p => p.Position <= PageSize).All(p => !p.IsSelected))
            {
                PageIndex = 1;
            }
        }

        /// <summary>
        /// The teardown runs in the worker's ProgressChanged handler, which BackgroundWorker raises
        /// on the synchronization context captured by RunWorkerAsync, while a dialog is displayed.
        /// RunWorkerCompleted shows any error and closes the busy indicator.
        /// </summary>
        protected override void OnDeactivated()
        {
            var worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) =>
            {
                base.OnDeactivated();
                Managers.QuantusHelper.QuantusDataReceived -= QuantusDataReceived;
                // Clearing editing resets all IsEditing flags so the next activation starts
                // without a half-edited item.
                ClearEditing();
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    ShowError("", e.Error);
                }
                DialogService.CloseBusyIndicator();
            };
            worker.DoWork += (s, e) =>
            {
                // DoWork only reports progress, so all actual cleanup happens in the
                // ProgressChanged handler above.
                worker.ReportProgress(10);
            };

            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.None, "", "", true);
        }

        /// <summary>
        /// Leaving is refused when the base class refuses it. After the run it depends on unsaved
        /// concentrations; during sample entry an Exit or Back navigation asks for confirmation
        /// when entered data would be lost.
        /// </summary>
        public override bool CanDeactivate(NavigationCommandParameter parameter)
        {
            if (!base.CanDeactivate(parameter))
            {
                return false;
            }

            if (State != SampleEntryViewState.EnteringSamples)
            {
                // Passing false asks whether unsaved concentration edits may be discarded.
                return CanLeaveQuantitation(false);
            }
            else if (parameter != null && !HardwareIsBusy)
            {
                if (parameter.NavigationType == NavigationType.Exit || parameter.NavigationType == NavigationType.Back)
                {
                    // The question appears only when the selection holds data and edits were made;
                    // the Yes answer allows leaving.
                    if (!DataEntryIsEmpty() && HasEdits)
                    {
                        string message = (parameter.NavigationType == NavigationType.Exit) ?
                            Resources.SampleEntryExitMessage :
                            Resources.SampleEntryExitMessageBack;
                        return DialogService.ShowYesNoMessageBox(message, Title, MessageBoxImage.Exclamation,
                            Valvabex.Instruments.Ares.Properties.Resources.YesButtonText,
                            Valvabex.Instruments.Ares.Properties.Resources.NoButtonText);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the "ExtractionPreProcessing" protocol with the LED green and returns whether it
        /// passed. A failed run flashes the LED red unless the user aborted it, shows the run
        /// error, and the LED is then switched off either way.
        /// </summary>
        protected bool TryRunExtractionPreProcessing(string extractionProtocolName)
        {
            Protocol protocol;
            if (!TryRetrieveProtocol("ExtractionPreProcessing", out protocol))
            {
                // A missing protocol or a run that did not start returns false before any LED
                // change is undone, so the LED state is left as it was.
                return false;
            }

            TurnLedIndicator(IndicatorLightMode.Green, true, true);

            string description = string.Format(Properties.Resources.PreparingForExtraction, extractionProtocolName);
            MethodRunningViewModel vm = RunProtocol(protocol, description);
            if (vm == null)
            {
                return false;
            }
            ProtocolRunInfo runInfo = vm.RunInfo;
            // Only the Passed status counts as success; aborted and failed runs both return false.
            bool isSuccessfull = runInfo.Status == ProtocolRunStatus.Passed;

            if (!isSuccessfull)
            {
                if (!vm.IsAbortedByUser)
                {
                    TurnLedIndicator(IndicatorLightMode.FlashRed, true, true);
                }

                ShowRunError(runInfo);
            }

            TurnLedIndicator(IndicatorLightMode.Off, true, true);

            return isSuccessfull;
        }

        /// <summary>
        /// Runs the "ControlStartTemperature" protocol and returns whether it passed; on failure
        /// the abort reason is shown in an error box. Unlike pre-processing, it does not touch the
        /// LED.
        /// </summary>
        protected bool TryControlStartTemperatureOfHeaterBlock(string extractionProtocolName)
        {
            Protocol protocol;
            if (!TryRetrieveProtocol("ControlStartTemperature", out protocol))
                return false;

            string description = string.Format(Properties.Resources.PreparingForExtraction, extractionProtocolName);
            MethodRunningViewModel vm = RunProtocol(protocol, description);
            if (vm == null)
            {
                return false;
            }
            ProtocolRunInfo runInfo = vm.RunInfo;

            bool isSuccessfull = runInfo.Status == ProtocolRunStatus.Passed;
            if (!isSuccessfull)
            {
                Tools.ShowMessage(DialogService, runInfo.AbortReason, Valvabex.Instruments.Ares.Properties.Resources.ControlStartTemperatureCaption, MessageBoxImage.Error);
            }
            return isSuccessfull;
        }

        /// <summary>
        /// Validates the deck against the vision result and returns true when extraction may
        /// continue. With autoDetectPositions the selection is first replaced by the detected
        /// cartridges, so the cartridge check then compares a selection with itself.
        /// </summary>
        private bool ApplyVisionSystemDetection(bool autoDetectPositions)
        {
            if (autoDetectPositions)
            {
                for (int i = 0; i < CartridgeItems.Count; i++)
                {
                    CartridgeItem ci = CartridgeItems[i];
                    // Each character of the detected cartridge string belongs to the position at
                    // the same index; '1' marks it both detected and selected, so "1101" selects
                    // positions 1, 2 and 4.
                    ci.IsSelected = ci.IsDetected = DetectedCartrigePositions[i] == '1';
                }
            }

            // Error messages are cleared first because every validator appends to ErrorMessage
            // rather than replacing it.
            ClearCartridgeSetupErrors();

            // All four checks run even when an earlier one fails, so every position collects all
            // its messages before they are shown.
            bool isValidCartrige = ValidateCartridgePositions();
            bool isValidFoils = ValidateFoilsPositions() != false;
            bool isValidPlungers = ValidatePlungersPositions() != false;
            bool isValidTubes = ValidateTubesPositions() != false;

            bool isValid = (isValidCartrige && isValidFoils && isValidPlungers && isValidTubes);
            if (!isValid)
            {
                // With showErrorOnMismatch true the handler returns false on every path, so any
                // failed check stops the start after its message is shown.
                return HandleMachineVisionValidationErrors(true, autoDetectPositions);
            }
            return true;
        }

        private void ClearCartridgeSetupErrors()
        {
            foreach (CartridgeItem ci in CartridgeItems)
            {
                ci.ErrorMessage = "";
            }
        }

        /// <summary>
        /// Reacts to failed vision checks and returns true only when a supervisor login accepts
        /// running despite the errors, which is offered only when showErrorOnMismatch is false.
        /// With nothing selected it offers to select the detected cartridges instead.
        /// </summary>
        private bool HandleMachineVisionValidationErrors(bool showErrorOnMismatch, bool acceptDetectedPositions)
        {
            bool proceedWithVisionSystemError = false;
            if (SelectedItems.Count == 0)
            {
                // Counts detected cartridges to build the message, e.g. 5 detected gives a
                // question to select all 5; 0 detected gives the cannot-start error.
                int nDetected = CartridgeItems.Count(cartridge => cartridge.IsDetected);
                string message = string.Format(Resources.VisionSystemDetectedCartridgesFormat, nDetected) + Environment.NewLine + Environment.NewLine;
                if (nDetected > 0)
                {
                    message += Resources.VisionSystemSelectAllQuestion;
                    // When acceptDetectedPositions is true the question is skipped and the
                    // detected positions are selected directly.
                    if (acceptDetectedPositions || DialogService.ShowYesNoMessageBox(message, Resources.MachineVisionInspection, MessageBoxImage.Question, Resources.VisionAcceptButtonText, Resources.CancelButtonText))
                    {
                        foreach (CartridgeItem ci in CartridgeItems)
                        {
                            ci.IsSelected = ci.IsDetected;
                        }
                    }
                }
                else
                {
                    message += Resources.ExtractionCannotStartMessage;
                    ShowErrorFromVisionSystem(message);
                }
            }
            else
            {
                // A selection exists, so the message is chosen by cause: position mismatches
                // first, then an object at an elution position, then a general fix-errors text.
                int nCartridgeMismatch = CartridgeItems.Count(cartridge => cartridge.HasErrors);
                // Pairs each tube character with the cartridge character at the same index; a pair
                // is flagged when they differ and the tube character is not '0'. Tube '1' with
                // cartridge '0' is flagged, tube '0' with cartridge '1' is not.
                bool possibleCoveredElutionTube = DetectedTubesPositions.Zip(DetectedCartrigePositions, (e, c) => e == c || e == '0').Contains(false);
                string message;
                if (nCartridgeMismatch > 0)
                {
                    message = string.Format(Resources.VisionSystemMismatchErrorFormat, nCartridgeMismatch);
                }
                else if (possibleCoveredElutionTube)
                {
                    message = Resources.VisionSystemUnexpectedObjectAtElutionPositionError;
                }
                else
                {
                    message = Resources.VisionFixErrorsMessage;
                }

                // Two line breaks separate the cause from the question or instruction appended
                // below.
                message += Environment.NewLine + Environment.NewLine;

                // Only the caller that passes false is offered the supervisor override; a
                // successful login is recorded in the audit trail.
                if (!showErrorOnMismatch)
                {
                    message += Resources.VisionContinueOnErrorQuestion;
                    try
                    {
                        proceedWithVisionSystemError = LoginDialogService.ShowLoginDialog(
                            Resources.VisionLoginDialogTitle,
                            message,
                            ValvabexRoles.Supervisor,
                            null);

                        if (!proceedWithVisionSystemError)
                        {
                            // A declined or failed login is turned into an exception so both catch
                            // paths report that extraction cannot start and leave the result
                            // false.
                            throw new InvalidCredentialException(Resources.LoginFailedMessage);
                        }

                        CreateAuditRecord("VisionSystemIgnored", "Vision System Errors Ignored", AuditItemOperationResult.Success);
                    }
                    catch (InvalidCredentialException invalidCredentialException)
                    {
                        var exceptionMetaData = new ExceptionMetaData(invalidCredentialException);

                        int? errorDetail = exceptionMetaData.AuthenticationErrorCode;
                        proceedWithVisionSystemError = false;
                        ShowError(Resources.ExtractionCannotStartMessage, invalidCredentialException);
                    }
                    catch (Exception e)
                    {
                        proceedWithVisionSystemError = false;
                        ShowError(Resources.ExtractionCannotStartMessage, e);
                    }
                }
                else
                {
                    message += Resources.ExtractionCannotStartMessage;
                    ShowErrorFromVisionSystem(message);
                }
            }
            return proceedWithVisionSystemError;
        }

        /// <summary>
        /// Logs the message with line breaks replaced by spaces, then logs each position that is
        /// selected or has errors, and finally offers to open the door.
        /// </summary>
        private void ShowErrorFromVisionSystem(string errorMessage)
        {
            Logger.Error("Vision System Error - " + errorMessage.Replace("\n", " ").Replace("\r", " "));
            for (int i = 0; i < CartridgeItems.Count; i++)
            {
                CartridgeItem cartridgeItem = CartridgeItems[i];
                string selection = cartridgeItem.IsSelected ? "selected" : "not selected";
                // Positions that are neither selected nor in error are not logged, keeping the log
                // to the relevant positions.
                if (cartridgeItem.HasErrors)
                {
                    Logger.InfoFormat("Position {0} - {1}. Errors: {2}.", cartridgeItem.Position, selection, cartridgeItem.ErrorMessage.Replace("\n", " ").Replace("\r", " "));
                }
                else if (cartridgeItem.IsSelected)
                {
                    Logger.InfoFormat("Position {0} - {1}. No errors", cartridgeItem.Position, selection);
                }
            }
            // Choosing the door button opens the door so the user can correct the deck; cancelling
            // leaves it closed.
            if (DialogService.ShowYesNoMessageBox(errorMessage, Resources.MachineVisionDetectionErrorMessage, MessageBoxImage.Error, Valvabex.Instruments.Ares.Properties.Resources.OpenDoor, Resources.CancelButtonText))
            {
                OpenDoor(true);
            }
        }

        protected override void OnKeyboardInput(string propertyName, string input)
        {
            base.OnKeyboardInput(propertyName, input);
            // Treat a typed concentration as a simulated quantus measurement.
            if (propertyName == "Concentration" && EditingItem != null && EditingItem.QuantitaionData != null)
            {
                // Blank input gives empty protocol and unit strings, any other input is tagged
                // with the simulator protocol and ng/ul; the volume is always "10" and the typed
                // text is kept as raw data.
                QuantusDataReceived(this, new QuantusEventArgs(new USBPortLib.DataEntry() { Concentration = QuantusHelper.ToConcentration(input), Protocol = String.IsNullOrWhiteSpace(input) ? "" : "Simulator", Unit = String.IsNullOrWhiteSpace(input) ? "" : "ng/ul", Time = DateTime.Now, Volume = "10", RawData = input }));
            }
        }

        protected override bool CanOpenKeyboard(object parameter)
        {
            // The concentration comes from the quantus unless a simulator is used.
            KbdTextBox kbdTextBox = parameter as KbdTextBox;
            // Only in the quantitation states, and only when neither Quantus simulator flag is
            // set, is the keyboard refused for the concentration box.
            if (State != SampleEntryViewState.EnteringSamples && kbdTextBox != null && kbdTextBox.PropertyName == "Concentration" && !ManagersHelper.IsQuantusUISimulator && !ManagersHelper.IsQuantusSimulator)
            {
                return false;
            }
            return base.CanOpenKeyboard(parameter);
        }

        /// <summary>
        /// Setting the model immediately rebuilds the title and the items through UpdateFromModel,
        /// replacing any items and selections that existed before.
        /// </summary>
        public ExtractionProtocolModel Model
        {
            get { return _extractionModel; }
            set
            {
                _extractionModel = value;
                UpdateFromModel();
            }
        }

        /// <summary>
        /// Setting the report does not rebuild the items; OnActivated does that when the state is
        /// MeasuringReport.
        /// </summary>
        public ExtractionRunReport Report
        {
            get { return _extractionReport; }
            set { _extractionReport = value; }
        }

        /// <summary>
        /// Built on first access from the model or report; later rebuilds reuse the same collection
        /// object so bindings keep working.
        /// </summary>
        public ObservableCollection<CartridgeItem> CartridgeItems
        {
            get
            {
                if (_cartridgeItems == null)
                {
                    InitializeCartridgeItems();
                }
                return _cartridgeItems;
            }
        }

        /// <summary>
        /// Created empty and filled from CartridgeItems on first access; afterwards
        /// Item_PropertyChanged refreshes it whenever an item's IsSelected changes.
        /// </summary>
        public ObservableCollection<CartridgeItem> SelectedItems
        {
            get
            {
                if (_selectedItems == null)
                {
                    _selectedItems = new ObservableCollection<CartridgeItem>();
                    UpdateSelectedItems();
                }
                return _selectedItems;
            }
        }

        /// <summary>
        /// First entry of EditingItems, set by UpdateEditingItems; concentration data and keyboard
        /// input apply to this item.
        /// </summary>
        public CartridgeItem EditingItem
        {
            get { return _editingItem; }
            set
            {
                if (_editingItem != value)
                {
                    _editingItem = value;
                    OnPropertyChanged("EditingItem");
                }
            }
        }

        /// <summary>
        /// Created empty and filled on first access; UpdateEditingItems refreshes it when an item's
        /// IsEditing changes outside a busy selection.
        /// </summary>
        public ObservableCollection<CartridgeItem> EditingItems
        {
            get
            {
                if (_editingItems == null)
                {
                    _editingItems = new ObservableCollection<CartridgeItem>();
                    UpdateEditingItems();
                }
                return _editingItems;
            }
        }

        /// <summary>
        /// The three selection flags come from EditingItems.Count in UpdateEditingItems: 0 clears
        /// all three, 1 sets single and selection, 2 or more sets multi and selection.
        /// </summary>
        public bool HasMultiSelection
        {
            get { return _hasMultiSelection; }
            set
            {
                if (_hasMultiSelection != value)
                {
                    _hasMultiSelection = value;
                    OnPropertyChanged("HasMultiSelection");
                }
            }
        }

        public bool HasSingleSelection
        {
            get { return _hasSingleSelection; }
            set
            {
                if (_hasSingleSelection != value)
                {
                    _hasSingleSelection = value;
                    OnPropertyChanged("HasSingleSelection");
                }
            }
        }

        public bool HasSelection
        {
            get { return _hasSelection; }
            set
            {
                if (_hasSelection != value)
                {
                    _hasSelection = value;
                    OnPropertyChanged("HasSelection");
                }
            }
        }

        /// <summary>
        /// Besides its own change, the sample setter raises changes for the other inputs, because
        /// cartridge, elution and custom fields can be required to match the sample ID and the view
        /// must re-read their IDataErrorInfo errors.
        /// </summary>
        public string SampleInput
        {
            get { return _sampleInput; }
            set
            {
                if (_sampleInput != value)
                {
                    _sampleInput = value;
                    OnPropertyChanged("SampleInput");
                    OnPropertyChanged("CartridgeInput");
                    OnPropertyChanged("ElutionInput");
                    OnPropertyChanged("ConcentrationInput");
                    OnPropertyChanged("FirstCustomScannedFieldInput");
                    OnPropertyChanged("SecondCustomScannedFieldInput");
                    ValidateAndApplyInput();
                }
            }
        }

        /// <summary>
        /// Unlike the other inputs, the lot setter does not call ValidateAndApplyInput; the lot
        /// reaches the items when another input changes or a scanned kit box is applied.
        /// </summary>
        public string LotInput
        {
            get { return _lotInput; }
            set
            {
                if (_lotInput != value)
                {
                    _lotInput = value;
                    OnPropertyChanged("LotInput");
                }
            }
        }

        /// <summary>
        /// Each of these input setters copies the full set of inputs to the editing items unless
        /// UpdateInputFields is writing them.
        /// </summary>
        public string CartridgeInput
        {
            get { return _cartridgeInput; }
            set
            {
                if (_cartridgeInput != value)
                {
                    _cartridgeInput = value;
                    OnPropertyChanged("CartridgeInput");
                    ValidateAndApplyInput();
                }
            }
        }

        public string ElutionInput
        {
            get { return _elutionInput; }
            set
            {
                if (_elutionInput != value)
                {
                    _elutionInput = value;
                    OnPropertyChanged("ElutionInput");
                    ValidateAndApplyInput();
                }
            }
        }

        /// <summary>
        /// Applied to a single editing item after conversion with QuantusHelper.ToConcentration;
        /// also cleared by ExecuteClearQuantusData and set from received Quantus data.
        /// </summary>
        public string ConcentrationInput
        {
            get { return _concentrationInput; }
            set
            {
                if (_concentrationInput != value)
                {
                    _concentrationInput = value;
                    OnPropertyChanged("ConcentrationInput");
                    ValidateAndApplyInput();
                }
            }
        }

        public SampleEntrySettingsViewModel SampleEntrySettings
        {
            get { return _sampleEntrySettings; }
            set
            {
                if (_sampleEntrySettings != value)
                {
                    _sampleEntrySettings = value;
                    OnPropertyChanged("SampleEntrySettings");
                }
            }
        }

        /// <summary>
        /// True when any entry field is switched on in the settings; the settings are created here
        /// when this is read before OnActivated.
        /// </summary>
        public bool HasEditableItems
        {
            get
            {
                if (_sampleEntrySettings == null)
                {
                    SampleEntrySettings = new SampleEntrySettingsViewModel(NavigationController, DialogService, Managers);
                }
                return _sampleEntrySettings.SampleID ||
                       _sampleEntrySettings.LotNumber ||
                       _sampleEntrySettings.CartridgeID ||
                       _sampleEntrySettings.FirstCustomScannedField ||
                       _sampleEntrySettings.SecondCustomScannedField ||
                       _sampleEntrySettings.ElutionTubeID;
            }
        }

        /// <summary>
        /// Set by Item_PropertyChanged for editable fields and reset after generated sample
        /// numbers, so only user changes count.
        /// </summary>
        public bool HasEdits
        {
            get { return _hasEdits; }
            set
            {
                if (_hasEdits != value)
                {
                    _hasEdits = value;
                    OnPropertyChanged("HasEdits");
                }
            }
        }

        /// <summary>
        /// True when selected items hold concentrations that differ from the last saved
        /// Quantitation, or when none is saved yet. Without any selected concentration it is false.
        /// </summary>
        public bool HasQuantitationEdits
        {
            get
            {
                if (SelectedItems.Count(p => p.HasConcentration) > 0)
                {
                    // A report without quantitations counts as edited as soon as one selected item
                    // has a concentration.
                    if (GeneratedReport.Quantitations == null || GeneratedReport.Quantitations.Length == 0)
                    {
                        return true;
                    }

                    var quantitation = GeneratedReport.Quantitations.Last();
                    // Index i of CartridgeItems is paired with index i of QuantitationPositions,
                    // so items and positions must keep the same order; unselected items are not
                    // compared.
                    for (int i = 0; i < CartridgeItems.Count; i++)
                    {
                        if (CartridgeItems[i].IsSelected &&
                            quantitation.QuantitationPositions[i] != CartridgeItems[i].QuantitaionData)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when every selected item has a concentration; an empty selection counts as complete
        /// (0 of 0).
        /// </summary>
        public bool IsQuantitationComplete
        {
            get { return SelectedItems.Count(p => p.HasConcentration) == SelectedItems.Count; }
        }

        public string FirstCustomScannedFieldInput
        {
            get { return _firstCustomScannedFieldInput; }
            set
            {
                if (_firstCustomScannedFieldInput != value)
                {
                    _firstCustomScannedFieldInput = value;
                    OnPropertyChanged("FirstCustomScannedFieldInput");
                    ValidateAndApplyInput();
                }
            }
        }

        public string SecondCustomScannedFieldInput
        {
            get { return _secondCustomScannedFieldInput; }
            set
            {
                if (_secondCustomScannedFieldInput != value)
                {
                    _secondCustomScannedFieldInput = value;
                    OnPropertyChanged("SecondCustomScannedFieldInput");
                    ValidateAndApplyInput();
                }
            }
        }

        /// <summary>
        /// Plain accessors with no change notification; the view reads this report only through
        /// other properties.
        /// </summary>
        public ExtractionRunReport GeneratedReport
        {
            get { return _generatedReport; }
            set { _generatedReport = value; }
        }

        public string InstructionsText
        {
            get { return _instructionsText; }
            set
            {
                if (_instructionsText != value)
                {
                    _instructionsText = value;
                    OnPropertyChanged("InstructionsText");
                }
            }
        }

        /// <summary>
        /// Leaving sample entry switches the help topic to quantitation; returning to sample entry
        /// leaves the help parameter unchanged.
        /// </summary>
        public SampleEntryViewState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    if (value != SampleEntryViewState.EnteringSamples)
                    {
                        HelpParameter = "SampleEntryViewModelQuantitation";
                    }
                    _state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// True only during QuantusDataReceived, so bindings can react while a measurement is being
        /// applied.
        /// </summary>
        public bool QuantusDataReceivedFlag
        {
            get { return _quantusDataReceivedFlag; }
            set
            {
                if (_quantusDataReceivedFlag != value)
                {
                    _quantusDataReceivedFlag = value;
                    OnPropertyChanged("QuantusDataReceivedFlag");
                }
            }
        }

        /// <summary>
        /// Moves the IsUpdated highlight: the previous item loses it and the new one gains it, so
        /// at most one item is marked at a time by this property.
        /// </summary>
        public CartridgeItem LastUpdatedItem
        {
            get { return _lastUpdatedItem; }
            set
            {
                if (_lastUpdatedItem != value)
                {
                    if (_lastUpdatedItem != null)
                    {
                        _lastUpdatedItem.IsUpdated = false;
                    }
                    _lastUpdatedItem = value;
                    if (_lastUpdatedItem != null)
                    {
                        _lastUpdatedItem.IsUpdated = true;
                    }
                    OnPropertyChanged("LastUpdatedItem");
                }
            }
        }

        /// <summary>
        /// While true, IsEditing changes skip the editing refresh in Item_PropertyChanged; setting
        /// it false refreshes EditingItems and the input fields once to catch up. The refresh runs
        /// before the flag is stored.
        /// </summary>
        public bool IsSelectionBusy
        {
            get { return _isSelectionBusy; }
            set
            {
                if (!value)
                {
                    UpdateEditingItems();
                    UpdateInputFields();
                }
                _isSelectionBusy = value;
            }
        }

        /// <summary>
        /// Written by SetLotInput in step with LotInput so the lot box can show the current lot.
        /// </summary>
        public string LotInputSelectedText
        {
            get { return _lotInputSelectedText; }
            set
            {
                if (_lotInputSelectedText != value)
                {
                    _lotInputSelectedText = value;
                    OnPropertyChanged("LotInputSelectedText");
                }
            }
        }

        int _pageIndex;
        /// <summary>
        /// Changing the page also raises ActivePage so the visible positions are re-read.
        /// </summary>
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                if (_pageIndex != value)
                {
                    _pageIndex = value;
                    OnPropertyChanged("PageIndex");
                    OnPropertyChanged("ActivePage");
                }
            }
        }

        /// <summary>
        /// Positions of the current page, e.g. PageIndex 1 gives first 25 and last 48; any other
        /// index follows the same formula.
        /// </summary>
        public IEnumerable<CartridgeItem> ActivePage
        {
            get
            {
                int first = PageIndex * PageSize + 1;
                int last = (PageIndex + 1) * PageSize;
                return CartridgeItems.Where(c => c.Position >= first && c.Position <= last);
            }
        }

        string _cartridgeBarcode;
        /// <summary>
        /// Position number typed or scanned by the user; ExecuteSelectCartridgeCommand reads it and
        /// then empties it.
        /// </summary>
        public string CartridgeBarcode
        {
            get { return _cartridgeBarcode; }
            set
            {
                if (_cartridgeBarcode != value)
                {
                    _cartridgeBarcode = value;
                    OnPropertyChanged("CartridgeBarcode");
                }
            }
        }

        /// <summary>
        /// One character per position from the vision system; the validators index these strings
        /// with the same index as CartridgeItems.
        /// </summary>
        public string DetectedCartrigePositions
        {
            get
            {
                return _visionSystem.DetectedCartrigePositions;
            }
        }

        public string DetectedPlungersPositions
        {
            get
            {
                return _visionSystem.DetectedPlungersPositions;
            }
        }

        public string DetectedTubesPositions
        {
            get
            {
                return _visionSystem.DetectedTubesPositions;
            }
        }

        public string DetectedFoilsPositions
        {
            get
            {
                return _visionSystem.DetectedFoilsPositions;
            }
        }

        /// <summary>
        /// Deck presence flags are used in cartridge error messages to explain missing positions
        /// and are passed to the running view model.
        /// </summary>
        public bool IsFrontDeckPresent
        {
            get
            {
                return _visionSystem.IsFrontDeckPresent;
            }
        }

        public bool IsBackDeckPresent
        {
            get
            {
                return _visionSystem.IsBackDeckPresent;
            }
        }

        /// <summary>
        /// Tray barcodes decide the starting page and which pages may be opened while the portal is
        /// on; both are handed to the extraction run.
        /// </summary>
        public string FrontTrayBarcode { get; set; }
        public string BackTrayBarcode { get; set; }

        /// <summary>
        /// When false, the cartridge check falls back to the selection and the plunger, tube and
        /// foil checks pass without inspection.
        /// </summary>
        public bool IsVisionDetectionValid
        {
            get
            {
                return _visionSystem.IsVisionDetectionValid;
            }
        }

        /// <summary>
        /// True when the model had no position in use at activation.
        /// </summary>
        private bool _isNew;
        private bool _isSampleEditingEnabled;

        /// <summary>
        /// Switched on by ExecuteEnableEditing after all positions are unlocked.
        /// </summary>
        public bool IsSampleEditingEnabled
        {
            get { return _isSampleEditingEnabled; }
            set
            {
                if (_isSampleEditingEnabled != value)
                {
                    _isSampleEditingEnabled = value;
                    OnPropertyChanged("IsSampleEditingEnabled");
                }
            }
        }

        /// <summary>
        /// Compared with item.Position only when items are built from the model, so it has to be
        /// assigned before Model is set or the items are rebuilt.
        /// </summary>
        public List<int> LockedPositions { get; set; }

        /// <summary>
        /// Passed unchanged to the extraction run.
        /// </summary>
        public Dictionary<int, SampleRecord> PortalData { get; set; }

        private bool _frontTrayHasErrors;
        /// <summary>
        /// Recomputed each time CanExecuteStartExtraction runs; VisionSystemCheckForElutionTubes
        /// can also set it from the tube and cartridge strings.
        /// </summary>
        public bool FrontTrayHasErrors
        {
            get { return _frontTrayHasErrors; }
            set
            {
                if (_frontTrayHasErrors != value)
                {
                    _frontTrayHasErrors = value;
                    OnPropertyChanged("FrontTrayHasErrors");
                }
            }
        }

        private bool _backTrayHasErrors;
        public bool BackTrayHasErrors
        {
            get { return _backTrayHasErrors; }
            set
            {
                if (_backTrayHasErrors != value)
                {
                    _backTrayHasErrors = value;
                    OnPropertyChanged("BackTrayHasErrors");
                }
            }
        }

        private bool _hasErrors;
        /// <summary>
        /// True when either tray has errors, set together with the tray flags.
        /// </summary>
        public bool HasErrors
        {
            get { return _hasErrors; }
            set
            {
                if (_hasErrors != value)
                {
                    _hasErrors = value;
                    OnPropertyChanged("HasErrors");
                }
            }
        }

        /// <summary>
        /// Set by ExecuteEnableEditing; when true and a login role is required,
        /// ExecuteStartExtraction asks for a login and comment before running.
        /// </summary>
        public bool PortalDataHasChanges { get; private set; }
        /// <summary>
        /// Reset at each portal start and filled with the approved change notice, which is passed
        /// to the run as user notes.
        /// </summary>
        public string UserComment { get; private set; }

        private int _inputColumnsCount;
        /// <summary>
        /// Set in OnActivated from the input field count.
        /// </summary>
        public int InputColumnsCount
        {
            get { return _inputColumnsCount; }
            set
            {
                if (_inputColumnsCount != value)
                {
                    _inputColumnsCount = value;
                    OnPropertyChanged("InputColumnsCount");
                }
            }
        }

        /// <summary>
        /// Copies the inputs to every editing item: with one item all fields, with several only the
        /// lot. A kit box gives each item its own DeepCopy; without one, clearExpirationDate resets
        /// an existing kit box's date to DateTime.MinValue.
        /// </summary>
        private void ValidateAndApplyInput(KitBox kitbox = null, bool clearExpirationDate = false)
        {
            // Returns at once while UpdateInputFields fills the boxes, so displaying an item does
            // not rewrite it.
            if (_doNotUpdateEditingItems)
            {
                return;
            }

            foreach (var item in EditingItems)
            {
                if (HasSingleSelection)
                {
                    item.Lot = LotInput;
                    item.Sample = SampleInput;
                    item.Cartridge = CartridgeInput;
                    item.Elution = ElutionInput;
                    // The concentration text is converted before storing; the other fields are
                    // copied as typed.
                    item.Concentration = QuantusHelper.ToConcentration(ConcentrationInput);
                    item.FirstCustomScannedField = FirstCustomScannedFieldInput;
                    item.SecondCustomScannedField = SecondCustomScannedFieldInput;
                }
                else
                {
                    item.Lot = LotInput;
                }
                if (kitbox != null)
                {
                    // DeepCopy is called per item so the positions do not share one kit box
                    // object.
                    item.ExtractionPosition.KitBox = kitbox.DeepCopy();
                }
                else if (item.ExtractionPosition.KitBox != null && clearExpirationDate)
                {
                    // DateTime.MinValue is the value ValidateLotInput reports as a missing
                    // expiration date.
                    item.ExtractionPosition.KitBox.ExpirationDate = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Rebuilds the items from the model, or from the report when there is no model,
        /// subscribing each to Item_PropertyChanged, then refreshes the selection and clears
        /// editing.
        /// </summary>
        private void InitializeCartridgeItems()
        {
            if (_cartridgeItems == null)
            {
                _cartridgeItems = new ObservableCollection<CartridgeItem>();
            }
            else
            {
                // CartridgeItems is read here only when _cartridgeItems already exists, so its
                // lazy getter cannot call back into this method.
                CartridgeItems.Clear();
            }

            if (_extractionModel != null)
            {
                foreach (ExtractionPosition position in _extractionModel.ExtractionPositions)
                {
                    var item = new CartridgeItem(position);
                    // An item is locked when its position appears in LockedPositions; a null list
                    // locks nothing. Report-built items are never locked here.
                    item.IsLockedForEditing = (LockedPositions == null || !LockedPositions.Contains(item.Position)) ? false : true;
                    _cartridgeItems.Add(item);
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }
            else if (_extractionReport != null)
            {
                foreach (ExtractionPosition position in _extractionReport.ExtractionPositions)
                {
                    var item = new CartridgeItem(position);
                    _cartridgeItems.Add(item);
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            // UpdateSelectedItems also renumbers Position to index + 1 for every item.
            UpdateSelectedItems();
            ClearEditing();
        }

        /// <summary>
        /// Gives every item with an empty sample a generated name in position order, e.g. positions
        /// 1 to 3 with position 2 already named: position 1 gets number 1 and position 3 gets
        /// number 2.
        /// </summary>
        private void InitializeAutoSampleIDs()
        {
            int number = 1;

            foreach (var item in _cartridgeItems)
            {
                if (String.IsNullOrEmpty(item.Sample))
                {
                    item.Sample = string.Format(Resources.SampleEntrySampleIdFormat, number++);
                }
            }
            // Writing the generated names fires Item_PropertyChanged, which sets HasEdits;
            // resetting it keeps generated names from counting as user edits.
            HasEdits = false;
        }

        /// <summary>
        /// Rebuilds the selected list in position order and renumbers each item's Position to its
        /// index + 1, so positions always match the collection order.
        /// </summary>
        private void UpdateSelectedItems()
        {
            SelectedItems.Clear();

            for (int i = 0; i < CartridgeItems.Count; i++)
            {
                var item = CartridgeItems[i];
                item.Position = i + 1;
                if (item.IsSelected)
                {
                    SelectedItems.Add(CartridgeItems[i]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the editing list, renumbers positions like UpdateSelectedItems, and derives the
        /// selection flags and EditingItem from the count.
        /// </summary>
        private void UpdateEditingItems()
        {
            EditingItems.Clear();

            for (int i = 0; i < CartridgeItems.Count; i++)
            {
                var item = CartridgeItems[i];
                item.Position = i + 1;
                if (item.IsEditing)
                {
                    EditingItems.Add(CartridgeItems[i]);
                }
            }

            HasSingleSelection = (EditingItems.Count == 1);
            HasSelection = (EditingItems.Count > 0);
            HasMultiSelection = (EditingItems.Count > 1);
            // EditingItem becomes null when nothing is edited.
            EditingItem = EditingItems.FirstOrDefault();
        }

        /// <summary>
        /// Returns true when the selection is acceptable: in sample entry each selected item must
        /// pass the kit and field checks, after the run each must pass the quantitation check. An
        /// empty selection passes only when isEmptySelectionAllowed is true.
        /// </summary>
        private bool ValidateDataEntry(bool isEmptySelectionAllowed = false)
        {
            // Errors are reset for all positions. The per-position checks below then
            // recompute errors across all positions.
            foreach (CartridgeItem item in CartridgeItems)
            {
                item.HasErrors = false;
                item.ErrorMessage = "";
            }

            bool isValid = true;

            if (SelectedItems.Count == 0)
            {
                // With no selection the result starts as isEmptySelectionAllowed, and no item loop
                // runs to change it.
                isValid = isEmptySelectionAllowed;
            }

            string firstSelectedKitCatalog = null;
            foreach (var item in SelectedItems)
            {
                bool hasErrors = false;

                if (State != SampleEntryViewState.EnteringSamples)
                {
                    // After the run only the quantitation consistency check applies; the entry
                    // fields are not checked.
                    if (ValidateQuantitation(item) != null)
                    {
                        hasErrors = true;
                    }

                    item.HasErrors = hasErrors;
                    if (item.HasErrors)
                    {
                        isValid = false;
                    }
                }
                else
                {
                    // The variable is reassigned on every pass, so each item's kit is compared
                    // with the previous selected item's kit, case-insensitively.
                    if (firstSelectedKitCatalog != null && !string.Equals(firstSelectedKitCatalog, item.Kit, StringComparison.InvariantCultureIgnoreCase))
                    {
                        StatusMessage = Resources.AllKitsValuesStatusMessage;
                        item.ErrorMessage = Resources.AllKitsValuesStatusMessage;
                        hasErrors = true;
                    }
                    firstSelectedKitCatalog = item.Kit;

                    // An item with every field blank fails ValidateItem even when no field is
                    // required.
                    if (!ValidateItem(item))
                    {
                        hasErrors = true;
                    }
                    // Each field validator appends its message to item.ErrorMessage and returns
                    // it; any non-null result marks the item.
                    if (ValidateSampleInput(item) != null)
                    {
                        hasErrors = true;
                    }
                    if (ValidateLotInput(item) != null)
                    {
                        hasErrors = true;
                    }
                    if (ValidateCartridgeInput(item) != null)
                    {
                        hasErrors = true;
                    }
                    if (ValidateElutionInput(item) != null)
                    {
                        hasErrors = true;
                    }
                    if (ValidateFirstCustomScannedFieldInput(item) != null)
                    {
                        hasErrors = true;
                    }
                    if (ValidateSecondCustomScannedFieldInput(item) != null)
                    {
                        hasErrors = true;
                    }

                    item.HasErrors = hasErrors;
                    if (item.HasErrors)
                    {
                        isValid = false;
                    }
                }
            }
            // The position checks run after the item checks, add their own messages and HasErrors
            // flags, but their results do not change the returned value.
            ValidateCartridgePositions();
            ValidatePlungersPositions();
            ValidateTubesPositions();
            ValidateFoilsPositions();
            StatusMessage = "";
            return isValid;
        }

        /// <summary>
        /// Compares each item's selection with the detected cartridge and returns true when every
        /// position matches. The local flag is set when a mismatch is found and the method returns
        /// its negation.
        /// </summary>
        private bool ValidateCartridgePositions()
        {
            // Vision data is used only when the vision system is allowed and the last detection is
            // valid.
            bool visionDetectionIsAvailableAndValid = Managers.SettingsHelper.VisionSystemSettings.AllowVisionSystem && IsVisionDetectionValid;
            bool isValid = false;
            for (int pos = 0; pos < CartridgeItems.Count; pos++)
            {
                CartridgeItem ci = CartridgeItems[pos];
                if (visionDetectionIsAvailableAndValid)
                {
                    ci.IsDetected = DetectedCartrigePositions[pos] == '1';
                }
                else
                {
                    // Without usable vision data, detection is copied from selection, so this
                    // check finds no mismatch.
                    ci.IsDetected = ci.IsSelected;
                }
                // A mismatch is either a selected position without a cartridge or a detected
                // cartridge that is not selected; the message names which case applies.
                if (ci.IsDetected != ci.IsSelected)
                {
                    isValid = true;
                    ci.HasErrors = true;
                    string trayMessage = "";
                    if (!ci.IsDetected)
                    {
                        // Indexes 24 and above belong to the back deck, lower ones to the front;
                        // the tray note is added only when that deck was not detected.
                        if (pos > 23)
                        {
                            if (!IsBackDeckPresent)
                            {
                                trayMessage = " (" + Resources.BackDeckTrayNotDetected + ")";
                            }
                        }
                        else if (!IsFrontDeckPresent)
                        {
                            trayMessage = " (" + Resources.FrontDeckTrayNotDetected + ")";
                        }
                    }

                    string message = "";
                    if (ci.IsDetected)
                    {
                        message = string.Format(Resources.ValidateCartridgePositionDeckPresentErrorMessage, ci.Position, trayMessage);
                    }
                    else
                    {
                        message = string.Format(Resources.ValidateCartridgePositionDeckNotPresentErrorMessage, ci.Position, trayMessage);
                    }
                    CreateErrorMessage(message, null, ci);
                }
            }

            return !isValid;
        }

        /// <summary>
        /// For positions with a detected cartridge and no earlier error, a character other than '1'
        /// in the plunger string is reported. Returns true when no plunger error is found or vision
        /// data is not usable.
        /// </summary>
        private bool ValidatePlungersPositions()
        {
            if (Managers.SettingsHelper.VisionSystemSettings.AllowVisionSystem && IsVisionDetectionValid)
            {
                bool isValid = false;
                for (int pos = 0; pos < CartridgeItems.Count; pos++)
                {
                    CartridgeItem ci = CartridgeItems[pos];
                    // Positions that already have an error are skipped, so a cartridge mismatch is
                    // not followed by a plunger message at the same position.
                    if (!ci.HasErrors)
                    {
                        if (ci.IsDetected)
                        {
                            if (DetectedPlungersPositions[pos] != '1')
                            {
                                isValid = true;
                                ci.HasErrors = true;
                                CreateErrorMessage(string.Format(Resources.ValidatePlungersErrorMessage, ci.Position), null, ci);
                            }
                        }
                    }
                }
                return !isValid;
            }
            return true;
        }

        /// <summary>
        /// Reports a tube that disagrees with the detected cartridge, or a covered tube; unlike the
        /// plunger and foil checks it also runs for positions that already have errors.
        /// </summary>
        private bool ValidateTubesPositions()
        {
            if (Managers.SettingsHelper.VisionSystemSettings.AllowVisionSystem && IsVisionDetectionValid)
            {
                bool isValid = false;
                for (int pos = 0; pos < CartridgeItems.Count; pos++)
                {
                    CartridgeItem ci = CartridgeItems[pos];
                    // '1' is read as a tube present and '2' as a tube with its cover present; a
                    // covered tube is an error even when a cartridge is detected.
                    bool isTubePresent = DetectedTubesPositions[pos] == '1';
                    bool isTubeCoverPresent = DetectedTubesPositions[pos] == '2';
                    if (ci.IsDetected != isTubePresent || isTubeCoverPresent)
                    {
                        isValid = true;
                        ci.HasErrors = true;
                        if (isTubeCoverPresent)
                        {
                            CreateErrorMessage(string.Format(Resources.CoveredTubeCapErrorMessage, ci.Position), null, ci);
                        }
                        else
                        {
                            string message = "";
                            if (isTubePresent)
                            {
                                message = string.Format(Resources.TubeDetectedAtPositionErrorMessage, ci.Position);
                            }
                            else
                            {
                                message = string.Format(Resources.TubeNotDetectedAtPositionErrorMessage, ci.Position);
                            }
                            CreateErrorMessage(message, null, ci);
                        }
                    }
                }
                return !isValid;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as the plunger check, reading the foil string: detected cartridges without
        /// an earlier error need '1' there, otherwise a foil-not-removed message is added.
        /// </summary>
        private bool ValidateFoilsPositions()
        {
            if (Managers.SettingsHelper.VisionSystemSettings.AllowVisionSystem && IsVisionDetectionValid)
            {
                bool isValid = false;
                for (int pos = 0; pos < CartridgeItems.Count; pos++)
                {
                    CartridgeItem cartridgeItem = CartridgeItems[pos];
                    if (!cartridgeItem.HasErrors)
                    {
                        if (cartridgeItem.IsDetected)
                        {
                            if (DetectedFoilsPositions[pos] != '1')
                            {
                                isValid = true;
                                cartridgeItem.HasErrors = true;
                                CreateErrorMessage(string.Format(Resources.CartridgeFoilNotRemovedErrorMessage, cartridgeItem.Position), null, cartridgeItem);
                            }
                        }
                    }
                }
                return !isValid;
            }
            return true;
        }

        /// <summary>
        /// True when no selected item holds data; an item for which IsAutoSample() is true counts
        /// as data once HasEdits is set. An empty selection returns true.
        /// </summary>
        public bool DataEntryIsEmpty()
        {
            foreach (var item in SelectedItems)
            {
                if (!item.IsEmpty)
                {
                    return false;
                }
                if (item.IsAutoSample() && HasEdits)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// False only when all seven fields are null, empty or whitespace.
        /// </summary>
        private bool ValidateItem(CartridgeItem item)
        {
            return !(string.IsNullOrWhiteSpace(item.Kit)
                    && string.IsNullOrWhiteSpace(item.Sample)
                    && string.IsNullOrWhiteSpace(item.Cartridge)
                    && string.IsNullOrWhiteSpace(item.Elution)
                    && string.IsNullOrWhiteSpace(item.Lot)
                    && string.IsNullOrWhiteSpace(item.FirstCustomScannedField)
                    && string.IsNullOrWhiteSpace(item.SecondCustomScannedField));
        }

        /// <summary>
        /// Sets the title from the protocol's display name when a model exists, then rebuilds the
        /// items in every case.
        /// </summary>
        private void UpdateFromModel()
        {
            if (_extractionModel != null)
            {
                Title = String.Format(Properties.Resources.SampleEntryTitle, _extractionModel.Protocol.DisplayName);
            }
            InitializeCartridgeItems();
        }

        /// <summary>
        /// Switches to concentration entry for a report: sets the title (with an aborted note when
        /// the run was aborted) and the report, optionally rebuilds the items from the report, then
        /// refreshes selection, editing, page and instructions.
        /// </summary>
        private void StartQuantusMeasurement(ExtractionRunReport report, bool initializeCartridges)
        {
            Title = String.Format(Properties.Resources.QuantusMeasurementTitle, report.Name);
            if (report.RunInfo.Status == ProtocolRunStatus.Aborted)
            {
                Title += Properties.Resources.SampleEntryAbortedTitleText;
            }
            GeneratedReport = report;
            if (initializeCartridges)
            {
                if (_cartridgeItems == null)
                {
                    _cartridgeItems = new ObservableCollection<CartridgeItem>();
                }
                else
                {
                    CartridgeItems.Clear();
                }

                // When the last saved quantitation is incomplete, the user decides whether to
                // continue it; Yes restores its data into the new items and makes a later save
                // replace it.
                if (CheckForPartiallyFinishedQuantitation(report))
                {
                    string message = Properties.Resources.SampleEntryQantitationPartiallyFinishedMessage;
                    _editExistingQuantitation = DialogService.ShowYesNoMessageBox(message, Title, MessageBoxImage.Question,
                         Properties.Resources.YesButtonText, Properties.Resources.NoButtonText);

                    if (_editExistingQuantitation)
                    {
                        // Set before the items are created so their restored QuantitaionData does
                        // not mark them as last updated.
                        _isLoadingExistingQuantitation = true;
                    }
                }

                // Items are created in report order, so index i of the positions matches index i
                // of the last quantitation when data is restored.
                for (int i = 0; i < report.ExtractionPositions.Length; i++)
                {
                    var item = new CartridgeItem(report.ExtractionPositions[i]);
                    _cartridgeItems.Add(item);
                    item.PropertyChanged += Item_PropertyChanged;

                    if (_editExistingQuantitation)
                    {
                        item.QuantitaionData = report.Quantitations.Last().QuantitationPositions[i];
                    }
                }

                // The flag is cleared once all items are restored so later measurements mark items
                // again.
                if (_isLoadingExistingQuantitation)
                {
                    _isLoadingExistingQuantitation = false;
                }
            }
            // Runs whether or not the items were rebuilt, so selection and editing always reflect
            // the current items.
            UpdateSelectedItems();
            ClearEditing();
            OnPropertyChanged("ActivePage");

            InstructionsText = Properties.Resources.PressOnNumberToEditConcentration;
        }

        /// <summary>
        /// Compares measured positions of the last quantitation with positions in use, e.g. 10 in
        /// use and 7 measured gives true. A report without quantitations gives false.
        /// </summary>
        private bool CheckForPartiallyFinishedQuantitation(ExtractionRunReport report)
        {
            if (report.Quantitations != null && report.Quantitations.Count() > 0)
            {
                int measured = report.Quantitations.Last().QuantitationPositions.Count(q => q.HasValue);
                int expected = report.ExtractionPositions.Count(p => p.IsInUse);
                return measured != expected;
            }
            return false;
        }

        /// <summary>
        /// Updates the applicable input fields depending on which item/items are being edited
        /// </summary>
        private void UpdateInputFields()
        {
            // The guard keeps the input setters below from writing back into the items through
            // ValidateAndApplyInput.
            _doNotUpdateEditingItems = true;
            if (!HasSelection)
            {
                SampleInput =
                CartridgeInput =
                LotInput =
                ElutionInput =
                ConcentrationInput =
                FirstCustomScannedFieldInput =
                SecondCustomScannedFieldInput =
                String.Empty;
            }
            else
            {
                // One editing item fills every box from that item; the concentration is shown
                // through QuantusHelper.ConcentrationToString.
                if (HasSingleSelection)
                {
                    CartridgeItem selectedItem = EditingItems[0];
                    SampleInput = selectedItem.Sample;
                    SetLotInput(selectedItem.Lot);
                    CartridgeInput = selectedItem.Cartridge;
                    ElutionInput = selectedItem.Elution;
                    ConcentrationInput = QuantusHelper.ConcentrationToString(selectedItem.Concentration);
                    FirstCustomScannedFieldInput = selectedItem.FirstCustomScannedField;
                    SecondCustomScannedFieldInput = selectedItem.SecondCustomScannedField;
                }
                else
                {
                    // With several items the lot box shows their common lot, or the placeholder as
                    // soon as one differs, e.g. lots A, A, B give "-". The other boxes keep their
                    // previous text.
                    string lot = EditingItems[0].Lot;
                    foreach (CartridgeItem item in EditingItems)
                    {
                        if (item.Lot != lot)
                        {
                            lot = LotMultiSelectionDisplayValue;
                            break;
                        }
                    }
                    SetLotInput(lot);
                }
                // Raising a change for each validated property makes the view re-read its
                // IDataErrorInfo error for the new selection.
                foreach (string property in ValidatedProperties)
                {
                    OnPropertyChanged(property);
                }
            }
            // Cleared again so later user input is copied to the items.
            _doNotUpdateEditingItems = false;
        }

        /// <summary>
        /// Returns the kit box's lot number, or null when the catalog number differs from the
        /// model's kit or the user refuses an expired kit. No comparison is made when the model has
        /// no kit.
        /// </summary>
        string CheckForBarcode(KitBox kitBox)
        {
            string errMsg = Properties.Resources.KitTypeMismatchErrorText;

            if (Model.Kit != null && Model.Kit.CatalogNumber != kitBox.CatalogNumber)
            {
                string msg = string.Format(
                    errMsg,
                    kitBox.CatalogNumber,
                    Model.Kit.CatalogNumber,
                    Model.Protocol.Name);

                Tools.ShowMessage(DialogService, msg, Title, MessageBoxImage.Error);

                return null;
            }

            // An expired kit is accepted only after the user answers Yes.
            if (kitBox.ExpirationDate < DateTime.Now)
            {
                string message = String.Format(Properties.Resources.ExpirationDateMessage, kitBox.ExpirationDate);
                if (!DialogService.ShowYesNoMessageBox(message,
                    Title,
                    MessageBoxImage.Warning,
                    Properties.Resources.YesButtonText,
                    Properties.Resources.NoButtonText))
                {
                    return null;
                }
            }

            return kitBox.LotNumber;
        }

        /// <summary>
        /// Asks for kit and standard, then stores the current concentrations of all positions as a
        /// new Quantitation. When continuing a partial quantitation it replaces the last one
        /// instead; returns false and leaves the report unchanged when the dialog is cancelled.
        /// </summary>
        private bool UpdateQuantitations()
        {
            // Works on a copy of the saved list, so the report is changed only at the end after
            // the dialog succeeds.
            List<Quantitation> oldQuantitations = GeneratedReport.Quantitations == null
                                                      ? new List<Quantitation>()
                                                      : new List<Quantitation>(
                                                            GeneratedReport.Quantitations);

            var quantitation = new Quantitation();
            quantitation.User = new Identity().Name; // Current user;
            quantitation.DateTime = DateTime.Now; // Current Date

            quantitation.KitUsed = "Kit TBD";
            quantitation.StandardUsed = "Standard TBD";
            // One slot per item, filled by index after the dialog.
            quantitation.QuantitationPositions = new QuantitaionData[CartridgeItems.Count];

            string kitUsed = "";
            string strdUsed = "";

            // Continuing a partial quantitation prefills the dialog with the kit and standard
            // saved last; otherwise both start empty.
            if (_editExistingQuantitation)
            {
                kitUsed = oldQuantitations.Last().KitUsed;
                strdUsed = oldQuantitations.Last().StandardUsed;
            }

            ParameterList param = new ParameterList();
            param.AddAsParameter("Kit Used", kitUsed);
            param.AddAsParameter("Standard Used", strdUsed);
            // The help parameter is cleared during the dialog and restored afterwards, so the
            // dialog does not take over this screen's help topic.
            object originalHelpParameter = HelpParameter;
            HelpParameter = null;
            var input = new InputViewModel(NavigationController, DialogService, this.Managers,
                param.Select(p => p.Value));

            bool ok = DialogService.DisplayDialogBox(
                DialogStatus.Normal,
                Resources.SampleEntryQuantitationParametersTitle,
                input);
            HelpParameter = originalHelpParameter;

            if (!ok)
            {
                return false;
            }

            quantitation.KitUsed = param["Kit Used"].AsString;
            quantitation.StandardUsed = param["Standard Used"].AsString;

            // Every position is copied, selected or not, so the array lines up with CartridgeItems
            // by index.
            for (int i = 0; i < CartridgeItems.Count; i++)
            {
                quantitation.QuantitationPositions[i] = CartridgeItems[i].QuantitaionData;
            }

            if (_editExistingQuantitation)
            {
                // The partial quantitation is dropped before the new one is added, so it is
                // replaced rather than kept twice.
                oldQuantitations.Remove(oldQuantitations.Last());
            }

            oldQuantitations.Add(quantitation);

            GeneratedReport.Quantitations = oldQuantitations.ToArray();
            return true;
        }

        /// <summary>
        /// Returns true when no concentration edits exist. With edits, save true asks to continue
        /// only when some selected items lack a concentration; save false asks whether the unsaved
        /// concentrations may be dropped.
        /// </summary>
        private bool CanLeaveQuantitation(bool save)
        {
            if (HasQuantitationEdits)
            {
                if (save && !IsQuantitationComplete)
                {
                    if (!DialogService.ShowYesNoMessageBox(Resources.ConcentrationWarningText,
                        Resources.Warning,
                        MessageBoxImage.Warning,
                        Resources.ContinueButtonText,
                        Resources.CancelButtonText))
                    {
                        return false;
                    }
                }
                else if (!save)
                {
                    string message = Resources.SampleEntryNotSavedConcentration;

                    if (!DialogService.ShowYesNoMessageBox(message, Resources.Warning, MessageBoxImage.Warning,
                        Resources.YesButtonText,
                        Resources.NoButtonText))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Leaving through a Back navigation returns to the screen that opened this one.
        /// </summary>
        void OpenReportPage()
        {
            NavigationController.NavigateTo(new NavigationCommandParameter(NavigationType.Back));
        }


        /// <summary>
        /// Clears every IsEditing flag and refreshes the editing list. It reads the field directly,
        /// so the items must already be built.
        /// </summary>
        private void ClearEditing()
        {
            // Also re-enables write-back in case it was left disabled.
            _doNotUpdateEditingItems = false;
            foreach (var item in _cartridgeItems)
            {
                item.IsEditing = false;
            }
            UpdateEditingItems();
        }

        /// <summary>
        /// Both properties are first set to empty so their equality checks cannot skip the change
        /// notification when the same lot is shown again.
        /// </summary>
        private void SetLotInput(string lot)
        {
            LotInputSelectedText = "";
            LotInput = "";
            LotInputSelectedText = lot;
            LotInput = lot;
        }

        /// <summary>
        /// Returns an error when the sample ID is required and empty. Without an item it checks
        /// SampleInput, and only when exactly one item is edited.
        /// </summary>
        private string ValidateSampleInput(CartridgeItem item)
        {
            var sample = item != null ? item.Sample : SampleInput;

            if (HasSingleSelection || item != null)
            {
                if (this.SampleEntrySettings.SampleID && String.IsNullOrEmpty(sample))
                {
                    string s1 = String.Format(Resources.EmptyFieldErrorMessage, Resources.SampleIdLabelText);
                    return CreateErrorMessage(s1, null, item);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an error when the lot is required and missing, or, for an item and when expired
        /// kits are not allowed, when its kit box has no expiration date or is expired. Without an
        /// item it checks LotInput whenever anything is edited.
        /// </summary>
        private string ValidateLotInput(CartridgeItem item)
        {
            if (this.SampleEntrySettings.LotNumber)
            {
                if (HasSelection || item != null)
                {
                    var lot = item != null ? item.Lot : LotInput;
                    bool missingLot = string.IsNullOrEmpty(lot);
                    // The placeholder is not a lot; with several items it counts as missing only
                    // if one of them really has an empty lot.
                    if (!missingLot && HasMultiSelection && lot == LotMultiSelectionDisplayValue)
                    {
                        missingLot = EditingItems.Count(i => string.IsNullOrEmpty(i.Lot)) > 0;
                    }
                    if (missingLot)
                    {
                        string s1 = String.Format(Resources.EmptyFieldErrorMessage, Resources.LotNumberLabelText);
                        return CreateErrorMessage(s1, null, item);
                    }

                    // Expiration is checked only per item because it needs the item's kit box.
                    if (item != null && !Managers.SettingsHelper.SetupSettings.AllowExpiredKits)
                    {
                        // DateTime.MinValue means no date was recorded, as set by
                        // ValidateAndApplyInput; this check comes before the expired check.
                        bool missingExpirationDateInformation = item.ExtractionPosition.KitBox.ExpirationDate == DateTime.MinValue;
                        bool isKitExpired = item.ExtractionPosition.KitBox.ExpirationDate < DateTime.Now;
                        if (missingExpirationDateInformation)
                        {
                            string s1 = String.Format(Resources.ExpirationDateNotSpecified, Resources.LotNumberLabelText);
                            return CreateErrorMessage(s1, null, item);
                        }
                        else if (isKitExpired)
                        {
                            string s1 = String.Format(Resources.ExpiredKit, Resources.LotNumberLabelText);
                            return CreateErrorMessage(s1, null, item);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects up to two errors: a required empty cartridge ID, and a cartridge ID that must
        /// equal the sample ID but does not; both are joined by CreateErrorMessage, e.g. empty
        /// cartridge and sample "S1" give both messages.
        /// </summary>
        private string ValidateCartridgeInput(CartridgeItem item)
        {
            string cartridgeText = item != null ? item.Cartridge : CartridgeInput;
            string sampleText = item != null ? item.Sample : SampleInput;

            if (HasSingleSelection || item != null)
            {
                string s1 = null;
                string s2 = null;

                if (this.SampleEntrySettings.CartridgeID && String.IsNullOrEmpty(cartridgeText))
                {
                    s1 = String.Format(Resources.EmptyFieldErrorMessage, Resources.CartridgeIdLabelText);
                }
                if (this.SampleEntrySettings.CartridgeIDMustMatchSampleID && cartridgeText != sampleText)
                {
                    s2 = String.Format(Resources.EqualFieldErrorMessage, Resources.CartridgeIdLabelText, Resources.SampleIdLabelText);
                }

                return CreateErrorMessage(s1, s2, item);
            }
            return null;
        }

        /// <summary>
        /// Same two checks as the cartridge validator, applied to the elution tube ID.
        /// </summary>
        private string ValidateElutionInput(CartridgeItem item)
        {
            var sampleText = item != null ? item.Sample : SampleInput;
            var elutionText = item != null ? item.Elution : ElutionInput;

            if (HasSingleSelection || item != null)
            {
                string s1 = null;
                string s2 = null;

                if (this.SampleEntrySettings.ElutionTubeID && String.IsNullOrEmpty(elutionText))
                {
                    s1 = String.Format(Resources.EmptyFieldErrorMessage, Resources.ElutionIdLabelText);
                }
                if (this.SampleEntrySettings.ElutionIDMustMatchSampleID && elutionText != sampleText)
                {
                    s2 = String.Format(Resources.EqualFieldErrorMessage, Resources.ElutionIdLabelText, Resources.SampleIdLabelText);
                }

                return CreateErrorMessage(s1, s2, item);
            }
            return null;
        }

        /// <summary>
        /// Same two checks for the first custom field, using the field name from the settings in
        /// the messages.
        /// </summary>
        private string ValidateFirstCustomScannedFieldInput(CartridgeItem item)
        {
            var sampleText = item != null ? item.Sample : SampleInput;
            var firstCustomScannedFieldText = item != null ? item.FirstCustomScannedField : FirstCustomScannedFieldInput;

            if (HasSingleSelection || item != null)
            {
                string s1 = null;
                string s2 = null;
                if (this.SampleEntrySettings.FirstCustomScannedField && String.IsNullOrEmpty(firstCustomScannedFieldText))
                {
                    s1 = String.Format(Resources.EmptyFieldErrorMessage, this.SampleEntrySettings.FirstCustomScannedFieldName);
                }
                if (this.SampleEntrySettings.FirstCustomScannedFieldMustMatchSampleID && firstCustomScannedFieldText != sampleText)
                {
                    s2 = String.Format(Resources.EqualFieldErrorMessage, this.SampleEntrySettings.FirstCustomScannedFieldName, Resources.SampleIdLabelText);
                }
                return CreateErrorMessage(s1, s2, item);
            }
            return null;
        }

        /// <summary>
        /// Same two checks for the second custom field, using its configured name.
        /// </summary>
        private string ValidateSecondCustomScannedFieldInput(CartridgeItem item)
        {
            var sampleText = item != null ? item.Sample : SampleInput;
            var secondCustomScannedFieldText = item != null ? item.SecondCustomScannedField : SecondCustomScannedFieldInput;

            if (HasSingleSelection || item != null)
            {
                string s1 = null;
                string s2 = null;
                if (this.SampleEntrySettings.SecondCustomScannedField && String.IsNullOrEmpty(secondCustomScannedFieldText))
                {
                    s1 = String.Format(Resources.EmptyFieldErrorMessage, this.SampleEntrySettings.SecondCustomScannedFieldName);
                }
                if (this.SampleEntrySettings.SecondCustomScannedFieldMustMatchSampleID && secondCustomScannedFieldText != sampleText)
                {
                    s2 = String.Format(Resources.EqualFieldErrorMessage, this.SampleEntrySettings.SecondCustomScannedFieldName, Resources.SampleIdLabelText);
                }
                return CreateErrorMessage(s1, s2, item);
            }
            return null;
        }

        /// <summary>
        /// Reports an item whose concentration came with a different protocol, unit or volume than
        /// another selected measured item. Returns null for a null item or one without a
        /// concentration, so the concentration box itself never gets an error.
        /// </summary>
        private string ValidateQuantitation(CartridgeItem item)
        {
            if (item == null || !item.HasConcentration)
            {
                return null;
            }

            int nDifferentProtocol = SelectedItems.Count(p => p.HasConcentration &&
                p.QuantitaionData.Protocol != item.QuantitaionData.Protocol);
            int nDifferentUnit = SelectedItems.Count(p => p.HasConcentration &&
                p.QuantitaionData.Unit != item.QuantitaionData.Unit);
            int nDifferentVolume = SelectedItems.Count(p => p.HasConcentration &&
                p.QuantitaionData.Volume != item.QuantitaionData.Volume);

            if (nDifferentProtocol > 0 || nDifferentVolume > 0 || nDifferentUnit > 0)
            {
                string s1 = Resources.SampleEntryQuantusProtocolError;
                string s2 = "";

                return CreateErrorMessage(s1, s2, item);
            }
            return null;
        }

        /// <summary>
        /// Joins s1 and s2 with a line break, skipping null parts, and appends the result to the
        /// item's ErrorMessage, again separated by a line break. Two nulls return null and leave
        /// the item unchanged.
        /// </summary>
        private string CreateErrorMessage(string s1, string s2, CartridgeItem item)
        {
            string errorMessage = s1;
            if (s2 != null)
            {
                if (errorMessage != null)
                {
                    errorMessage += Environment.NewLine;
                }
                errorMessage += s2;
            }
            if (item != null && errorMessage != null)
            {
                if (!string.IsNullOrEmpty(item.ErrorMessage))
                {
                    item.ErrorMessage += Environment.NewLine;
                }
                item.ErrorMessage += errorMessage;
            }
            return errorMessage;
        }

        #region Commands

        /// <summary>
        /// Each command is created on first access and then reused, so the view always binds to the
        /// same instance.
        /// </summary>
        public ICommand MoveToNextItemCommand
        {
            get
            {
                if (_moveToNextItemCommand == null)
                {
                    _moveToNextItemCommand = new RelayCommand(
                        param => ExecuteMoveToNextItem(param),
                        param => CanExecuteMoveToNextItem(param)
                    );
                }
                return _moveToNextItemCommand;
            }
        }

        /// <summary>
        /// Available only while one item is edited and more than one is selected.
        /// </summary>
        public virtual bool CanExecuteMoveToNextItem(object parameter)
        {
            return HasSingleSelection && SelectedItems.Count > 1;
        }

        /// <summary>
        /// Moves editing to the next unlocked selected item in position order, wrapping to the
        /// first after the last, and switches to the page holding it. Exceptions are logged, not
        /// shown.
        /// </summary>
        public virtual void ExecuteMoveToNextItem(object parameter)
        {
            try
            {
                // Locked items are skipped, so navigation visits only editable positions.
                var selItems = new List<CartridgeItem>(SelectedItems.Where(p => !p.IsLockedForEditing).OrderBy(p => p.Position));
                int n = selItems.Count;
                if (n > 1)
                {

                    for (int i = 0; i < n; i++)
                    {
                        if (selItems[i].IsEditing)
                        {
                            // Wraps around: with 3 items, editing the third (index 2) moves to
                            // index 0.
                            int j = (i + 1) % n;
                            var item = selItems[j];
                            // The current item is cleared before the next is set, so the editing
                            // list ends with exactly one item.
                            selItems[i].IsEditing = false;
                            // The UI is refreshed before and after the page switch so the page
                            // change takes effect before the new item starts editing.
                            if (item.Position > PageSize && PageIndex != 1)
                            {
                                Tools.RefreshUI();
                                PageIndex = 1;
                                Tools.RefreshUI();
                            }
                            if (item.Position <= PageSize && PageIndex != 0)
                            {
                                Tools.RefreshUI();
                                PageIndex = 0;
                                Tools.RefreshUI();
                            }
                            item.IsEditing = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ExecuteMoveToNextItem failed", ex);
            }
        }

        public ICommand MoveToPreviousItemCommand
        {
            get
            {
                if (_moveToPreviousItemCommand == null)
                {
                    _moveToPreviousItemCommand = new RelayCommand(
                        param => ExecuteMoveToPreviousItem(param),
                        param => CanExecuteMoveToPreviousItem(param)
                    );
                }
                return _moveToPreviousItemCommand;
            }
        }

        public virtual bool CanExecuteMoveToPreviousItem(object parameter)
        {
            return HasSingleSelection && SelectedItems.Count > 1;
        }

        /// <summary>
        /// Moves editing to the previous unlocked selected item, wrapping from the first to the
        /// last, and switches to its page the same way as the next-item command.
        /// </summary>
        public virtual void ExecuteMoveToPreviousItem(object parameter)
        {
            try
            {
                var selItems = new List<CartridgeItem>(SelectedItems.Where(p => !p.IsLockedForEditing).OrderBy(p => p.Position));
                int n = selItems.Count;
                if (n > 1)
                {
                    for (int i = n - 1; i >= 0; i--)
                    {
                        if (selItems[i].IsEditing)
                        {
                            selItems[i].IsEditing = false;
                            // With i above 0, (i - 1) % n is just i - 1; the first item is handled
                            // below by jumping to index n - 1.
                            if (i > 0)
                            {
                                int j = (i - 1) % n;
                                var item = selItems[j];
                                if (item.Position <= PageSize && PageIndex != 0)
                                {
                                    Tools.RefreshUI();
                                    PageIndex = 0;
                                    Tools.RefreshUI();
                                }
                                if (item.Position > PageSize && PageIndex != 1)
                                {
                                    Tools.RefreshUI();
                                    PageIndex = 1;
                                    Tools.RefreshUI();
                                }
                                item.IsEditing = true;
                                break;
                            }
                            else
                            {
                                var item = selItems[n - 1];
                                if (item.Position <= PageSize && PageIndex != 0)
                                {
                                    Tools.RefreshUI();
                                    PageIndex = 0;
                                    Tools.RefreshUI();
                                }
                                if (item.Position > PageSize && PageIndex != 1)
                                {
                                    Tools.RefreshUI();
                                    PageIndex = 1;
                                    Tools.RefreshUI();
                                }
                                item.IsEditing = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ExecuteMoveToPreviousItem failed", ex);
            }
        }

        public ICommand OpenScanBarcodeDialogCommand
        {
            get
            {
                if (_openScanBarcodeDialogCommand == null)
                {
                    _openScanBarcodeDialogCommand = new RelayCommand(
                        param => ExecuteOpenScanBarcodeDialog(param),
                        param => CanExecuteOpenScanBarcodeDialog(param)
                    );
                }
                return _openScanBarcodeDialogCommand;
            }
        }

        public virtual bool CanExecuteOpenScanBarcodeDialog(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Opens the barcode scan for the model's kit catalog number; when any scanned protocol ID
        /// is not Guid.Empty, the kit box's lot goes to the lot box and the kit box is applied to
        /// every editing item.
        /// </summary>
        public virtual void ExecuteOpenScanBarcodeDialog(object parameter)
        {
            Guid protocolID = Guid.Empty;
            KitBox kitBox = null;


            var protocols = ScanProtocolID(out kitBox, "", Model.Kit.CatalogNumber);
            if (protocols.Where(id => id != Guid.Empty).FirstOrDefault() != Guid.Empty)
            {
                LotInput = kitBox.LotNumber;
                ValidateAndApplyInput(kitBox);
            }
        }

        public ICommand ShowInputErrorCommand
        {
            get
            {
                if (_showInputErrorCommand == null)
                {
                    _showInputErrorCommand = new RelayCommand(
                        param => ExecuteShowInputError(param),
                        param => CanExecuteShowInputError(param)
                    );
                }
                return _showInputErrorCommand;
            }
        }

        /// <summary>
        /// Available only with a parameter, whose text is then shown as the error.
        /// </summary>
        public virtual bool CanExecuteShowInputError(object parameter) { return parameter != null; }

        public virtual void ExecuteShowInputError(object parameter)
        {
            Tools.ShowMessage(DialogService, parameter.ToString(), Title, MessageBoxImage.Error);
        }

        public ICommand StartExtractionCommand
        {
            get
            {
                if (_startExtractionCommand == null)
                {
                    _startExtractionCommand = new RelayCommand(
                        param => ExecuteStartExtraction(param),
                        param => CanExecuteStartExtraction(param)
                    );
                }
                return _startExtractionCommand;
            }
        }

        /// <summary>
        /// Runs all checks before an extraction and starts it: portal connection and login,
        /// duplicate samples, session, door, checklist, vision inspection and pre-processing. Any
        /// refusal returns without starting; a failed pre-processing leaves the screen.
        /// </summary>
        public virtual void ExecuteStartExtraction(object parameter)
        {
            // The LED is switched off only when the hardware is idle.
            if (!HardwareIsBusy)
            {
                TurnLedIndicator(IndicatorLightMode.Off, true, true);
            }

            // With the portal on, a lost connection stops the start; changed portal data then
            // needs a login with the configured role and a comment.
            if (IsPortalEnabled)
            {
                if (!ApolloDB.CheckConnection())
                {
                    string message = Resources.PortalNotConnectedTurnOff;
                    Tools.ShowMessage(DialogService, message, Title, MessageBoxImage.Error);
                    return;
                }

                Valvabex.Security.Accounts.ValvabexRoles roles = Managers.SettingsHelper.GetRequiredLoginRoleToEditPortalData();
                UserComment = "";
                // No login is asked when no role is required, even if portal data changed.
                if (roles != ValvabexRoles.None)
                {
                    if (this.PortalDataHasChanges)
                    {
                        string message = Resources.SampleEntryLoginMessage + ". " + Resources.SampleEntryLoginRoleMessage + " " + roles;
                        LoginDialogContext context = new LoginDialogContext(Title, message, roles) { IsUserCommentVisible = true, AssertRoles = roles };


                        bool loggedIn = LoginDialogService.ShowLoginDialog(context);

                        if (!loggedIn)
                        {
                            Tools.ShowMessage(DialogService,
                                Resources.LoginFailed, Title,
                                MessageBoxImage.Error);
                            return;
                        }

                        // The comment and approving user go into the audit record and, as a
                        // notice, into the run's user notes.
                        string logMessage = "Portal Data Changed" + "\r\n" + context.UserComment + "\r\n" + "Approved from user '" + context.UserName + "'";
                        UserComment = string.Format(Resources.PortalDataChangedNotice, context.UserComment, context.UserName);
                        CreateAuditRecord(
                            "Portal Data Changed", logMessage, AuditItemOperationResult.Success);
                    }
                }
            }

            // Duplicate sample IDs stop the start only when the user cancels the warning.
            if (!CanContinueWithDuplicates())
            {
                return;
            }

            if (!CreateSessionIfNeeded("ExecuteStartExtraction.Checklist"))
            {
                return;
            }
            // Editing is cleared before the dialogs so no half-edited item remains.
            ClearEditing();
            bool door;
            if (!TryQueryIsDoorOpen(out door))
            {
                return;
            }
            // When the door is reported as not open the user is asked to open it, and cancelling
            // stops the start.
            if (!door)
            {
                if (!DialogService.ShowYesNoMessageBox(Resources.DoorOpenMessage, Resources.DoorText, MessageBoxImage.Warning, Resources.OkButtonText, Resources.CancelButtonText))
                {
                    return;
                }
                OpenDoor(true);
            }

            // The checklist is built from the model's position string and protocol name and is
            // also handed to the running view model.
            var checkList = new AresCheckListViewModel(this, new ExtractionCheckList(Model.ToPositionString(), _extractionModel.Protocol.DisplayName));
            checkList.UpdateCheckListItems(ValidationStatus.Warning, false);
            if (!DialogService.DisplayDialogBox(DialogStatus.CheckList, Resources.ExtractionChecklistTitle, checkList))
            {
                return;
            }

            VisionSystemSettings vs = Managers.SettingsHelper.VisionSystemSettings;
            // Only the exact auto-detect string makes the run replace the selection with the
            // detected positions.
            var autoDetectPositions = (parameter as string) == AutoDetectCartridgesMode;
            if (vs.AllowVisionSystem)
            {
                // A failed inspection clears old position errors and shows the inspection error
                // instead of position checks.
                MachineVisionInspectionResult result = _visionSystem.MachineVisionInspection();
                if (result != MachineVisionInspectionResult.OK)
                {
                    ClearCartridgeSetupErrors();
                    string message = _visionSystem.GetMashineVisionErrorText(result);
                    ShowErrorFromVisionSystem(message);
                    return;
                }
                if (!ApplyVisionSystemDetection(autoDetectPositions))
                {
                    return;
                }
            }
            // A failed pre-processing clears HasEdits so the Exit navigation is not stopped by the
            // unsaved-entry question in CanDeactivate.
            if (!TryRunExtractionPreProcessing(_extractionModel.Protocol.DisplayName))
            {
                HasEdits = false;
                NavigationController.NavigateTo(new NavigationCommandParameter(NavigationType.Exit));
                return;
            }

            if (!CreateSessionIfNeeded("ExecuteStartExtraction"))
            {
                return;
            }

            // The LED turns green just before the running page opens.
            TurnLedIndicator(IndicatorLightMode.Green, true, true);

            // The running view model receives the positions, catalog, tray barcodes, deck flags,
            // portal data and notes; PortalTest is set only for a new model started with the
            // -PortalTest command-line argument.
            var protocolRunVm = new ExtractionMethodRunningViewModel(_extractionModel.Protocol, NavigationController, DialogService, Managers)
            {
                CloseButtonLabel = Resources.OpenDoor,
                ShowReportButton = false,
                CheckListViewModel = checkList,
                ExtractionPositions = _extractionModel.ExtractionPositions.ToArray(),
                Catalog = Model.Kit.CatalogNumber,
                FrontTrayBarcode = FrontTrayBarcode,
                BackTrayBarcode = BackTrayBarcode,
                PortalTest = _isNew && Environment.GetCommandLineArgs().Contains("-PortalTest"),
                IsBackDeckPresent = IsBackDeckPresent,
                IsFrontDeckPresent = IsFrontDeckPresent,
                PortalData = PortalData,
                UserNotes = UserComment
            };
            protocolRunVm.HelpParameter = "ExtractionProtocolRunning";
            // The running view stays open after completion and does not check the run status
            // itself.
            protocolRunVm.AutoCloseOnCompleted = false;
            protocolRunVm.DoNotCheckRunStatusOnCompleted = true;



            NavigationController.NavigateTo(new AresNavigationParameter(AresView.ExtractionRunningPage, NavigationType.Forward) { ViewModel = protocolRunVm });
        }

        /// <summary>
        /// When the settings ask for a duplicate warning, fewer distinct sample IDs than selected
        /// items means a duplicate, e.g. A, A, B give 2 groups for 3 items; the user may continue.
        /// </summary>
        private bool CanContinueWithDuplicates()
        {
            if (Managers.SettingsHelper.SampleEntrySettings.MustWarnForDuplicateSampleID)
            {
                if (SelectedItems.GroupBy(c => c.Sample).Count() < SelectedItems.Count())
                {
                    string message = Properties.Resources.DuplicateSampleMessage;
                    string caption = Properties.Resources.DuplicateSampleTitle;
                    return DialogService.ShowYesNoMessageBox(message, caption,
                                    MessageBoxImage.Question,
                                    Valvabex.Instruments.Ares.Properties.Resources.ContinueButtonText,
                                    Valvabex.Instruments.Ares.Properties.Resources.CancelButtonText);
                }
            }
            return true;
        }

        /// <summary>
        /// Besides answering, each evaluation recomputes all position errors through
        /// ValidateDataEntry and the tray error flags. The start is allowed only for valid entry,
        /// an idle instrument, valid inputs and a successful last portal update.
        /// </summary>
        public virtual bool CanExecuteStartExtraction(object parameter)
        {
            bool isValid = ValidateDataEntry() && !Managers.IsInstrumentBusy && IsValid;

            // Only positions that are selected or detected count for the tray flags; the first 24
            // belong to the front tray, the rest to the back.
            FrontTrayHasErrors = CartridgeItems.Take(PageSize).Any(c => c.HasErrors && (c.IsSelected || c.IsDetected));
            BackTrayHasErrors = CartridgeItems.Skip(PageSize).Any(c => c.HasErrors && (c.IsSelected || c.IsDetected));
            HasErrors = FrontTrayHasErrors || BackTrayHasErrors;

            // Runs after the flags are set so it can only add tube errors to a tray that has none
            // yet.
            VisionSystemCheckForElutionTubes();

            return isValid && !IsLastPortalUpdateFailed;
        }

        /// <summary>
        /// Marks a tray as having errors when a tube character differs from its cartridge character
        /// and is not '0', using the same pairing as the mismatch message. Errors from the
        /// detection strings are logged as warnings, not shown.
        /// </summary>
        private void VisionSystemCheckForElutionTubes()
        {
            try
            {
                if (Managers.SettingsHelper.VisionSystemSettings.AllowVisionSystem && _visionSystem.IsVisionDetectionValid)
                {
                    if (!this.FrontTrayHasErrors)
                    {
                        FrontTrayHasErrors = DetectedTubesPositions.Take(PageSize).Zip(DetectedCartrigePositions.Take(PageSize), (e, c) => e == c || e == '0').Contains(false);
                    }
                    if (!this.BackTrayHasErrors)
                    {
                        BackTrayHasErrors = DetectedTubesPositions.Skip(PageSize).Zip(DetectedCartrigePositions.Skip(PageSize), (e, c) => e == c || e == '0').Contains(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Vision System error with Detected Tubes/Cartridges Positions ", ex);
            }
        }

        public ICommand SaveQuantitationCommand
        {
            get
            {
                if (_saveQuantitationCommand == null)
                {
                    _saveQuantitationCommand = new RelayCommand(
                        param => ExecuteSaveQuantitation(param),
                        param => CanExecuteSaveQuantitation(param)
                    );
                }
                return _saveQuantitationCommand;
            }
        }

        /// <summary>
        /// Saving needs concentration edits, a valid selection and valid inputs.
        /// </summary>
        public virtual bool CanExecuteSaveQuantitation(object parameter)
        {
            return HasQuantitationEdits && ValidateDataEntry() && IsValid;
        }

        /// <summary>
        /// Confirms incomplete data, adds the new Quantitation when edits exist, stores the report,
        /// exports it when auto export is on and returns to the report page. Cancelling the
        /// confirmation or the parameter dialog stops before storing.
        /// </summary>
        public virtual void ExecuteSaveQuantitation(object parameter)
        {
            if (!CanLeaveQuantitation(true))
            {
                return;
            }

            if (HasQuantitationEdits)
            {
                if (!UpdateQuantitations())
                {
                    return;
                }
            }

            StoreReport(GeneratedReport);

            // With auto export, PDF and Excel files follow their own settings, while a TSV file is
            // always written.
            if (Managers.SettingsHelper.ExportSettings.AllowAutoExport)
            {
                var typeId = StoredItem.GetTypeID(typeof(ExtractionRunReport));
                if (Managers.SettingsHelper.ExportSettings.ExportToPDFFile)
                {
                    ExportToFile("Pdf", typeId, GeneratedReport.ID);
                }
                if (Managers.SettingsHelper.ExportSettings.ExportToExcelFile)
                {
                    ExportToFile("Excel", typeId, GeneratedReport.ID);
                }
                ExportToFile("Tsv", typeId, GeneratedReport.ID);
            }

            OpenReportPage();
        }

        public ICommand ViewReportCommand
        {
            get
            {
                if (_viewReportCommand == null)
                {
                    _viewReportCommand = new RelayCommand(
                        param => ExecuteViewReport(param),
                        param => CanExecuteViewReport(param)
                    );
                }
                return _viewReportCommand;
            }
        }

        public virtual bool CanExecuteViewReport(object parameter) { return true; }

        public virtual void ExecuteViewReport(object parameter)
        {
            OpenReportPage();
        }

        public ICommand ClearQuantusDataCommand
        {
            get
            {
                if (_clearQuantusDataCommand == null)
                {
                    _clearQuantusDataCommand = new RelayCommand(
                        param => ExecuteClearQuantusData(param),
                        param => CanExecuteClearQuantusData(param)
                    );
                }
                return _clearQuantusDataCommand;
            }
        }

        public virtual bool CanExecuteClearQuantusData(object parameter)
        {
            // Clearing is allowed only when the edited item holds measured data.
            return EditingItem != null && EditingItem.QuantitaionData != null && EditingItem.QuantitaionData.HasValue;
        }

        /// <summary>
        /// Emptying the box also sets the item's concentration from the empty text; the new empty
        /// data object then makes the item the last updated one.
        /// </summary>
        public virtual void ExecuteClearQuantusData(object parameter)
        {
            ConcentrationInput = "";
            EditingItem.QuantitaionData = new QuantitaionData();
        }

        public ICommand ActivatePageCommand
        {
            get
            {
                if (_activatePageCommand == null)
                {
                    _activatePageCommand = new RelayCommand(
                        param => ExecuteActivatePage(param),
                        param => CanExecuteActivatePage(param)
                    );
                }
                return _activatePageCommand;
            }
        }

        /// <summary>
        /// Enabled when the target page differs from the current one. With the portal on during
        /// sample entry, a missing front barcode forces page 1 and a missing back barcode forces
        /// page 0; with both missing the back check wins and page 0 is the target.
        /// </summary>
        public virtual bool CanExecuteActivatePage(object parameter)
        {
            int param = Convert.ToInt32(parameter);
            if (State == SampleEntryViewState.EnteringSamples && IsPortalEnabled)
            {
                if (String.IsNullOrEmpty(FrontTrayBarcode))
                {
                    param = 1;
                }
                if (String.IsNullOrEmpty(BackTrayBarcode))
                {
                    param = 0;
                }
            }

            return (PageIndex != param);
        }

        /// <summary>
        /// Clears editing and refreshes the UI before switching; "0" selects page 0 and any other
        /// parameter selects page 1.
        /// </summary>
        public virtual void ExecuteActivatePage(object parameter)
        {
            try
            {
                ClearEditing();
                Tools.RefreshUI();
                if ((parameter as string) == "0")
                {
                    PageIndex = 0;
                }
                else
                {
                    PageIndex = 1;
                }
            }
            catch (Exception ex)
            {
                ShowError(Valvabex.Instruments.Ares.Properties.Resources.SampleEntryViewModelActivatePageCommandError, ex);
            }
        }

        public ICommand SelectCartridgeCommand
        {
            get
            {
                if (_selectCartridgeCommand == null)
                {
                    _selectCartridgeCommand = new RelayCommand(
                        param => ExecuteSelectCartridgeCommand(param),
                        param => CanExecuteSelectCartridgeCommand(param)
                    );
                }
                return _selectCartridgeCommand;
            }
        }

        public virtual bool CanExecuteSelectCartridgeCommand(object parameter) { return true; }

        /// <summary>
        /// Selects the position whose 1-based number is in CartridgeBarcode and shows its page,
        /// e.g. "7" selects index 6 on page 0 and "30" selects index 29 on page 1. Out-of-range or
        /// non-numeric input shows an error, and the box is emptied in every case.
        /// </summary>
        public virtual void ExecuteSelectCartridgeCommand(object parameter)
        {
            if (CartridgeBarcode != "")
            {
                int num = 0;
                try
                {
                    num = Convert.ToInt32(CartridgeBarcode) - 1;
                    if (num < 0 || num >= CartridgeItems.Count)
                    {
                        ShowError(string.Format(Resources.IncorrectBarcodeErrorMessage, 1, CartridgeItems.Count, CartridgeBarcode));
                        return;
                    }
                    if (num < PageSize)
                    {
                        PageIndex = 0;
                    }
                    if (num >= PageSize)
                    {
                        PageIndex = 1;
                    }
                    CartridgeItems[num].IsSelected = true;
                    UpdateSelectedItems();
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
                finally
                {
                    CartridgeBarcode = "";
                }
            }
            else
            {
                ShowError(string.Format(Resources.EmptyBarcodeErrorMessage, 1, CartridgeItems.Count));
            }
        }

        public ICommand AddRemoveSampleCommand
        {
            get
            {
                if (_addRemoveSampleCommand == null)
                {
                    _addRemoveSampleCommand = new RelayCommand(
                        param => ExecuteAddRemoveSample(param),
                        param => CanExecuteAddRemoveSample(param)
                    );
                }
                return _addRemoveSampleCommand;
            }
        }

        /// <summary>
        /// Only a CartridgeItem parameter enables toggling; the toggle then fires
        /// Item_PropertyChanged, which refreshes SelectedItems.
        /// </summary>
        public virtual bool CanExecuteAddRemoveSample(object parameter) { return parameter is CartridgeItem; }

        public virtual void ExecuteAddRemoveSample(object parameter)
        {
            try
            {
                (parameter as CartridgeItem).IsSelected = !(parameter as CartridgeItem).IsSelected;
            }
            catch (Exception ex)
            {
                ShowError(Valvabex.Instruments.Ares.Properties.Resources.EnableEditingCommandFailedErrorMessage, ex);
            }
        }

        RelayCommand _enableEditingCommand;
        public ICommand EnableEditingCommand
        {
            get
            {
                if (_enableEditingCommand == null)
                {
                    _enableEditingCommand = new RelayCommand(
                        param => ExecuteEnableEditing(param),
                        param => CanExecuteEnableEditing(param)
                    );
                }
                return _enableEditingCommand;
            }
        }

        public virtual bool CanExecuteEnableEditing(object parameter)
        {
            return true;
        }

        /// <summary>
        /// After confirmation, unlocks every position and marks portal data as changed, which makes
        /// ExecuteStartExtraction ask for a login when a role is required.
        /// </summary>
        public virtual void ExecuteEnableEditing(object parameter)
        {
            try
            {
                if (DialogService.ShowYesNoMessageBox(
                    Resources.SampleEntrySampleEditingWillBeEnabledMessage,
                    Title,
                    MessageBoxImage.Question, Properties.Resources.ContinueButtonText,
                    Properties.Resources.CancelButtonText))
                {
                    foreach (var item in CartridgeItems)
                    {
                        item.IsLockedForEditing = false;
                    }
                    IsSampleEditingEnabled = true;
                    this.PortalDataHasChanges = true;
                }

            }
            catch (Exception ex)
            {
                ShowError(Valvabex.Instruments.Ares.Properties.Resources.EnableEditingCommandFailedErrorMessage, ex);
            }
        }
        #endregion

        /// <summary>
        /// Keeps the lists in step with item changes: selection changes rebuild SelectedItems,
        /// editing changes refresh EditingItems and the input boxes unless a selection is busy, and
        /// new quantitation data marks the last updated item. Changes to editable fields also set
        /// HasEdits.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as CartridgeItem;
            if (e.PropertyName == "IsSelected")
            {
                UpdateSelectedItems();
            }
            else if (e.PropertyName == "IsEditing")
            {
                if (!IsSelectionBusy)
                {
                    UpdateEditingItems();
                    UpdateInputFields();
                }

                // An item that starts editing loses its updated highlight, and LastUpdatedItem is
                // cleared if it pointed to that item.
                if (item.IsEditing)
                {
                    item.IsUpdated = false;
                    if (LastUpdatedItem == item)
                    {
                        LastUpdatedItem = null;
                    }
                }
            }
            else if (e.PropertyName == "QuantitaionData" && !_isLoadingExistingQuantitation)
            {
                // Restored data is ignored through the loading flag, so only new measurements move
                // the highlight.
                LastUpdatedItem = item;
            }

            // The check runs for every event, including those handled above.
            if ((_editableProperties as IList<string>).Contains(e.PropertyName))
            {
                HasEdits = true;
            }
        }

        /// <summary>
        /// Applies a Quantus measurement to the single edited item, shows it in the box and moves
        /// editing to the next selected item. It is ignored during sample entry, and with zero or
        /// several edited items only the flag is toggled.
        /// </summary>
        private void QuantusDataReceived(object sender, QuantusEventArgs e)
        {
            if (State == SampleEntryViewState.EnteringSamples) return;
            QuantusDataReceivedFlag = true;

            if (HasSingleSelection)
            {
                foreach (var item in EditingItems)
                {
                    item.Concentration = e.QuantitationData.Concentration;
                    item.QuantitaionData = e.QuantitationData;
                }
                ConcentrationInput = QuantusHelper.ConcentrationToString(e.QuantitationData.Concentration);

                // Moving on lets the next measurement go straight to the next position.
                ExecuteMoveToNextItem(null);

                // Commands are asked to re-check their availability, since the data that enables
                // saving has changed.
                CommandManager.InvalidateRequerySuggested();
            }
            QuantusDataReceivedFlag = false;
        }

        #region IDataErrorInfo/IInputValidation Members

        /// <summary>
        /// No object-level error is reported; all errors are per property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Called by the view for each bound property name; names outside ValidatedProperties
        /// return null.
        /// </summary>
        public string this[string propertyName]
        {
            get { return GetValidationError(propertyName); }
        }

        /// <summary>
        /// Sample entry validates the six entry boxes; every other state validates only the
        /// concentration box.
        /// </summary>
        public string[] ValidatedProperties
        {
            get
            {
                if (State == SampleEntryViewState.EnteringSamples)
                {
                    return new[] { "SampleInput", "LotInput", "CartridgeInput", "ElutionInput", "FirstCustomScannedFieldInput", "SecondCustomScannedFieldInput" };
                }
                return new[] { "ConcentrationInput" };
            }
        }

        /// <summary>
        /// Routes each validated property to its validator with a null item, so the validator reads
        /// the input box and applies the selection rules.
        /// </summary>
        public string GetValidationError(string propertyName)
        {
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string error = null;

            switch (propertyName)
            {
                case "SampleInput":
                    error = ValidateSampleInput(null);
                    break;
                case "LotInput":
                    error = ValidateLotInput(null);
                    break;
                case "CartridgeInput":
                    error = ValidateCartridgeInput(null);
                    break;
                case "ElutionInput":
                    error = ValidateElutionInput(null);
                    break;
                case "FirstCustomScannedFieldInput":
                    error = ValidateFirstCustomScannedFieldInput(null);
                    break;
                case "SecondCustomScannedFieldInput":
                    error = ValidateSecondCustomScannedFieldInput(null);
                    break;
                case "ConcentrationInput":
                    error = ValidateQuantitation(null);
                    break;
            }
            return error;
        }

        /// <summary>
        /// True only when no validated property of the current state has an error; read by the
        /// start and save commands.
        /// </summary>
        public bool IsValid
        {
            get
            {
                foreach (var p in ValidatedProperties)
                {
                    if (GetValidationError(p) != null)
                        return false;
                }
                return true;
            }
        }

        #endregion
    }
}
