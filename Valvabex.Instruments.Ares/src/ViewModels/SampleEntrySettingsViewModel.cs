/*
 * Edits the sample entry settings in a dialog through a private working copy, then writes that
 * copy back to the shared settings and to storage. Load creates the working copy once, fills it
 * from Managers.SettingsHelper.SampleEntrySettings and normalises it. Each bound property reads
 * and writes the working copy directly and raises change notification. Several setters cascade:
 * turning off a scanned field clears its must-match flag, and turning off Sample ID clears every
 * must-match flag and the duplicate warning. Custom field name edits run a uniqueness check that
 * sets per-field error flags, which HasErrors and the dialog read.
 */
#region Using Directives

using Valvabex.Instruments.Ares.Services;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// Settings dialog view model whose state lives in one SampleEntrySettings working copy, so
    /// Load must run before any bound property is read or written.
    /// </summary>
    public class SampleEntrySettingsViewModel : AresSettingsDialogViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Working copy edited by the dialog; null until the first Load, after which it is reused
        /// and refilled on each later Load.
        /// </summary>
        private SampleEntrySettings _settings;
        /// <summary>
        /// Written only when the two custom field names are found equal; the two error flags, not
        /// this text, tell whether that error is still current.
        /// </summary>
        private string _errorMessage;
        /// <summary>
        /// Set by ValidateCustomScannedFieldNames when the first name was being edited while the
        /// names clashed; cleared by Load or by any validation that finds no clash.
        /// </summary>
        private bool _firstCustomFieldHasError;
        /// <summary>
        /// Counterpart flag for the second custom field name, set only when the clash was found
        /// while editing that name.
        /// </summary>
        private bool _secondCustomFieldHasError;
        /// <summary>
        /// Created lazily by ShowInputErrorCommand and then kept for the lifetime of the view
        /// model.
        /// </summary>
        private RelayCommand _showInputErrorCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Only the dialog title is set here; the settings are not read until Load runs.
        /// </summary>
        public SampleEntrySettingsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            this.Title = Properties.Resources.SampleEntrySettingsTitle;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The shared settings object is updated before storage is attempted, so if StoreObject
        /// throws, the in-memory shared settings already hold the edits while no audit record is
        /// written. Storing _settings works because Load copied the shared object's ID into it.
        /// </summary>
        public override void Save()
        {
            // Commit the ViewModel changes to the Settings object.
            try
            {
                // After making a copy of the original settings for auditing purposes, commit all the changes to the Local Settings object.
                CopySettings(Managers.SettingsHelper.SampleEntrySettings, _settings);

                // Actually save the updated settings to the database.
                Managers.StorageHelper.StoreObject(_settings);

                // Audit the settings change.
                CreateAuditRecord(Properties.Resources.SampleEntrySettingsUpdated, _settings.ToAuditString());
            }
            catch (Exception ex)
            {
                // Any failure in copying, storing or auditing is shown to the user here rather
                // than passed on to the caller.
                this.ShowError(Properties.Resources.FailedToStoreSettings, ex);
            }
        }

        /// <summary>
        /// Discards any unsaved edits in the working copy by overwriting it from the shared
        /// settings, then applies the rules that tie other options to Sample ID.
        /// </summary>
        public override void Load()
        {
            if (_settings == null)
            {
                // CopySettings never copies ID, so the ID is taken from the shared settings once,
                // here, so that Save stores over the same record.
                _settings = new SampleEntrySettings();
                _settings.ID = Managers.SettingsHelper.SampleEntrySettings.ID;
            }
            
            // Working copy is the destination, so every field except ID is refreshed from the
            // shared settings.
            CopySettings(_settings, Managers.SettingsHelper.SampleEntrySettings);
            // Error flags are only ever set by name validation, so clearing them here gives a
            // reloaded dialog a clean start.
            FirstCustomFieldHasError = false;
            SecondCustomFieldHasError = false;

            // If Sample Tracking is enabled and Sample ID is not currently checked, check Sample ID.
            if (Managers.SettingsHelper.InterconnectSoftwareSettings.IsEnabledSampleTracking && !_settings.SampleID)
            {
                // Written to the working copy directly rather than through the SampleID property,
                // so no change notification or cascade runs for this step.
                _settings.SampleID = true;
                // Persists the forced Sample ID immediately, and this also pushes the reloaded
                // values through the copy, store and audit path of Save.
                Save();
            }

            // Applies the Sample ID cascade to the freshly loaded values. If stored data has a
            // must-match flag set while Sample ID is off, the flag is cleared in the working copy,
            // but not saved until Save.
            OnSampleIdChanged();
        }

        /// <summary>
        /// Example: FirstCustomScannedField on with the name "  " is whitespace only, so this
        /// returns true. Both fields on with distinct names and no flags set returns false.
        /// </summary>
        public override bool HasErrors()
        {
            // A checked custom scanned field needs a name, and the custom field names must not be flagged as equal.
            if ((FirstCustomScannedField && string.IsNullOrWhiteSpace(FirstCustomScannedFieldName)) ||
                (SecondCustomScannedField && string.IsNullOrWhiteSpace(SecondCustomScannedFieldName)) ||
                FirstCustomFieldHasError || SecondCustomFieldHasError)
            {
                return true;
            }

            return false;
        }

        public bool SampleID
        {
            get { return _settings.SampleID; }
            set
            {
                if (_settings.SampleID != value)
                {
                    _settings.SampleID = value;
                    // The dependent flags are cleared before SampleID's own notification, so bound
                    // views see them change first.
                    OnSampleIdChanged();
                    OnPropertyChanged();
                }
            }
        }

        protected virtual void OnSampleIdChanged()
        {
            // Nothing changes when Sample ID is turned on; the dependent options keep whatever
            // values they had.
            if (!this.SampleID)
            {
                // Chained assignment goes through each property setter, so each flag that actually
                // changes raises its own notification.
                MustWarnForDuplicateSampleID = CartridgeIDMustMatchSampleID = ElutionIDMustMatchSampleID
                    = FirstCustomScannedFieldMustMatchSampleID = SecondCustomScannedFieldMustMatchSampleID = false;
            }
        }

        public bool LotNumber
        {
            get { return _settings.LotNumber; }
            set
            {
                if (_settings.LotNumber != value)
                {
                    _settings.LotNumber = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns true only when research mode is on and sample tracking is off; outside research
        /// mode, or with tracking on, it returns false.
        /// </summary>
        public bool IsInterconnectSoftwareDisabled
        {
            get
            {
                // Always allow if I'm not in ResearchMode
                if (!Managers.IsResearchModeEnabled)
                    return false;

                // If I am in ResearchMode but am enabled, allow them to make the changes.
                else if (Managers.IsResearchModeEnabled && Managers.SettingsHelper.InterconnectSoftwareSettings.IsEnabledSampleTracking)
                    return false;

                // In ResearchMode and ISW is not enabled - don't allow them to change these lock down these settings.
                return true;
            }
        }

        /// <summary>
        /// Follows research mode directly, so the kit lot number option is editable exactly when
        /// research mode is on.
        /// </summary>
        public bool IsKitLotNumberEnabled
        {
            get
            {
                // Always allow in ResearchMode
                return Managers.IsResearchModeEnabled;
            }
        }

        public bool CartridgeID
        {
            get { return _settings.CartridgeID; }
            set
            {
                if (_settings.CartridgeID != value)
                {
                    _settings.CartridgeID = value;

                    // Disable CartridgeIDMustMatchSampleID if the user is turning off CartridgeID
                    CartridgeIDMustMatchSampleID &= value;
                    OnPropertyChanged();
                }
            }
        }

        public bool ElutionTubeID
        {
            get { return _settings.ElutionTubeID; }
            set
            {
                if (_settings.ElutionTubeID != value)
                {
                    _settings.ElutionTubeID = value;

                    // Disable ElutionIDMustMatchSampleID if the user is turning off ElutionTubeID
                    ElutionIDMustMatchSampleID &= value;
                    OnPropertyChanged();
                }
            }
        }

        public bool CartridgeIDMustMatchSampleID
        {
            get { return _settings.CartridgeIDMustMatchSampleID; }
            set
            {
                if (_settings.CartridgeIDMustMatchSampleID != value)
                {
                    _settings.CartridgeIDMustMatchSampleID = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool ElutionIDMustMatchSampleID
        {
            // The view model name differs from the stored field name
            // ElutionTubeIDMustMatchSampleID; CopySettings uses the stored name.
            get { return _settings.ElutionTubeIDMustMatchSampleID; }
            set
            {
                if (_settings.ElutionTubeIDMustMatchSampleID != value)
                {
                    _settings.ElutionTubeIDMustMatchSampleID = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool FirstCustomScannedField
        {
            get { return _settings.FirstCustomScannedField; }
            set
            {
                if (_settings.FirstCustomScannedField != value)
                {
                    _settings.FirstCustomScannedField = value;

                    // Disable FirstCustomScannedFieldMustMatchSampleID if the user is turning off FirstCustomScannedField
                    FirstCustomScannedFieldMustMatchSampleID &= value;
                    OnPropertyChanged();

                    // Validate the Custom Scanned Field name is unique from the other Custom Scanned Field name when this changes.
                    ValidateCustomScannedFieldNames("FirstCustomScannedFieldName");
                }
            }
        }
        
        public string FirstCustomScannedFieldName
        {
            get { return _settings.FirstCustomScannedFieldName; }
            set
            {
                // Comparison uses string equality, which is ordinal and case sensitive, so "Lot"
                // and "lot" count as different names.
                if (_settings.FirstCustomScannedFieldName != value)
                {
                    _settings.FirstCustomScannedFieldName = value;
                    OnPropertyChanged();
                    ValidateCustomScannedFieldNames("FirstCustomScannedFieldName");
                }
            }
        }

        public bool FirstCustomScannedFieldMustMatchSampleID
        {
            get { return _settings.FirstCustomScannedFieldMustMatchSampleID; }
            set
            {
                if (_settings.FirstCustomScannedFieldMustMatchSampleID != value)
                {
                    _settings.FirstCustomScannedFieldMustMatchSampleID = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SecondCustomScannedField
        {
            get { return _settings.SecondCustomScannedField; }
            set
            {
                if (_settings.SecondCustomScannedField != value)
                {
                    _settings.SecondCustomScannedField = value;

                    // Disable SecondCustomScannedFieldMustMatchSampleID if the user is turning off SecondCustomScannedField
                    SecondCustomScannedFieldMustMatchSampleID &= value;
                    OnPropertyChanged();

                    // Validate the Custom Scanned Field name is unique from the other Custom Scanned Field name when this changes.
                    ValidateCustomScannedFieldNames("SecondCustomScannedFieldName");
                }
            }
        }

        public string SecondCustomScannedFieldName
        {
            get { return _settings.SecondCustomScannedFieldName; }
            set
            {
                if (_settings.SecondCustomScannedFieldName != value)
                {
                    _settings.SecondCustomScannedFieldName = value;
                    OnPropertyChanged();
                    ValidateCustomScannedFieldNames("SecondCustomScannedFieldName");
                }
            }
        }

        public bool SecondCustomScannedFieldMustMatchSampleID
        {
            get { return _settings.SecondCustomScannedFieldMustMatchSampleID; }
            set
            {
                if (_settings.SecondCustomScannedFieldMustMatchSampleID != value)
                {
                    _settings.SecondCustomScannedFieldMustMatchSampleID = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool MustWarnForDuplicateSampleID
        {
            get { return _settings.MustWarnForDuplicateSampleID; }
            set
            {
                if (_settings.MustWarnForDuplicateSampleID != value)
                {
                    _settings.MustWarnForDuplicateSampleID = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Counts how many of the six scannable fields are enabled; for example, Sample ID and
        /// Cartridge ID on with the rest off gives 2.
        /// </summary>
        public int InputFieldsCount
        {
            get
            {
                int inputFields = 0;

                if (_settings.SampleID)
                {
                    inputFields++;
                }
                if (_settings.LotNumber)
                {
                    inputFields++;
                }
                if (_settings.CartridgeID)
                {
                    inputFields++;
                }
                if (_settings.ElutionTubeID)
                {
                    inputFields++;
                }
                if (_settings.FirstCustomScannedField)
                {
                    inputFields++;
                }
                if (_settings.SecondCustomScannedField)
                {
                    inputFields++;
                }

                return inputFields;
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool FirstCustomFieldHasError
        {
            get { return _firstCustomFieldHasError; }
            set
            {
                if (_firstCustomFieldHasError != value)
                {
                    _firstCustomFieldHasError = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SecondCustomFieldHasError
        {
            get { return _secondCustomFieldHasError; }
            set
            {
                if (_secondCustomFieldHasError != value)
                {
                    _secondCustomFieldHasError = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes the same managers helper the base class holds, for callers outside the class
        /// hierarchy.
        /// </summary>
        public ManagersHelper GetManagers()
        {
            return Managers;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Copies thirteen fields from src to dest. ID is left untouched, so dest keeps its own
        /// record identity.
        /// </summary>
        private void CopySettings(SampleEntrySettings dest, SampleEntrySettings src)
        {
            dest.SampleID = src.SampleID;
            dest.LotNumber = src.LotNumber;
            dest.CartridgeID = src.CartridgeID;
            dest.ElutionTubeID = src.ElutionTubeID;
            dest.CartridgeIDMustMatchSampleID = src.CartridgeIDMustMatchSampleID;
            dest.ElutionTubeIDMustMatchSampleID = src.ElutionTubeIDMustMatchSampleID;
            dest.FirstCustomScannedField = src.FirstCustomScannedField;
            dest.FirstCustomScannedFieldMustMatchSampleID = src.FirstCustomScannedFieldMustMatchSampleID;
            dest.FirstCustomScannedFieldName = src.FirstCustomScannedFieldName;
            dest.SecondCustomScannedField = src.SecondCustomScannedField;
            dest.SecondCustomScannedFieldMustMatchSampleID = src.SecondCustomScannedFieldMustMatchSampleID;
            dest.SecondCustomScannedFieldName = src.SecondCustomScannedFieldName;
            dest.MustWarnForDuplicateSampleID = src.MustWarnForDuplicateSampleID;
        }

        /// <summary>
        /// propertyName selects which error flag to raise. A clash needs both fields enabled and
        /// equal names, which includes both names null.
        /// </summary>
        private void ValidateCustomScannedFieldNames(string propertyName)
        {
            // Validate the 2 custom scanned required field names are unique from one another.
            if (FirstCustomScannedField && SecondCustomScannedField && FirstCustomScannedFieldName == SecondCustomScannedFieldName)
            {
                // Only the flag for the field being edited is raised; the other flag keeps its
                // value. Example: with the first name "Batch", typing "Batch" as the second name
                // sets only SecondCustomFieldHasError.
                if (propertyName == "FirstCustomScannedFieldName")
                {
                    FirstCustomFieldHasError = true;
                }
                if (propertyName == "SecondCustomScannedFieldName")
                {
                    SecondCustomFieldHasError = true;
                }
                // Both names are passed to the resource format string, in first then second order.
                ErrorMessage = string.Format(Properties.Resources.EqualCustomFieldsErrorMessage, FirstCustomScannedFieldName, SecondCustomScannedFieldName);
            }
            else
            {
                // Any state without a clash clears both flags together, whichever field triggered
                // the check.
                FirstCustomFieldHasError = false;
                SecondCustomFieldHasError = false;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// The command is enabled only when a parameter is supplied, and executing it shows that
        /// parameter's text as an error.
        /// </summary>
        public ICommand ShowInputErrorCommand
        {
            get
            {
                if (_showInputErrorCommand == null)
                {
                    // The lambdas forward to the virtual methods, so subclasses that override them
                    // change the command's behaviour without rebuilding it.
                    _showInputErrorCommand = new RelayCommand(p =>
                    {
                        ExecuteShowInputError(p);
                    },
                    p =>
                    {
                        return CanExecuteShowInputError(p);
                    });
                }

                return _showInputErrorCommand; ;
            }
        }

        /// <summary>
        /// Overridable gate; with the default rule, a null parameter keeps the command disabled,
        /// and that protects the ToString call in ExecuteShowInputError.
        /// </summary>
        public virtual bool CanExecuteShowInputError(object parameter)
        {
            return parameter != null;
        }

        public virtual void ExecuteShowInputError(object parameter)
        {
            // Shows the message through the dialog service in an error message box, with the
            // dialog title as caption.
            Tools.ShowMessage(DialogService, parameter.ToString(), this.Title, MessageBoxImage.Error);
        }
        #endregion
    }
}
