/*
 * Edits the sanitization settings: two on/off switches and three durations in minutes. Load copies
 * the values from Managers.SettingsHelper.SanitizeSettings into the properties. Save writes them
 * back to that settings object, clears the pending flag for each switch that is off, then stores
 * the settings and writes an audit record. HasErrors rejects an enabled switch whose time is zero
 * or less. Each of the three text input properties shows an error message when its text does not
 * match the value of its integer property.
 */
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;

namespace Valvabex.Instruments.Ares.ViewModels
{
    public class SanitizeSettingsViewModel : AresSettingsDialogViewModelBase
    {
        private bool _sanitizeDuringSelfTest;
        private bool _sanitizeAfterExtraction;
        private int _sanitizationTimeInMinutes;
        private int _startupSanitizationTimeInMinutes;
        private int _sanitizationTreatmentTimeInMinutes;
        /// <summary>
        /// Raw text entered for the times. Each setter compares its text with the ToString of a
        /// paired integer: default goes with the treatment time, post with
        /// SanitizationTimeInMinutes, and startup with StartupSanitizationTimeInMinutes.
        /// </summary>
        private string _defaultSanitizationTimeInput;
        private string _postSanitizationTimeInput;
        private string _startupSanitizationTimeInput;

        /// <summary>
        /// SanitizeSettingsViewModel constructor calls the base constructor and sets the title
        /// </summary>
        public SanitizeSettingsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : 
            base(navigationController, dialogService, managers)
        {
            Title = Resources.SanitizeSettingsTitle;
        }

        /// <summary>
        /// Like the other value properties, it raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool SanitizeAfterExtraction
        {
            get { return _sanitizeAfterExtraction; }
            set
            {
                if (_sanitizeAfterExtraction != value)
                {
                    _sanitizeAfterExtraction = value;
                    OnPropertyChanged("SanitizeAfterExtraction");
                }
            }
        }
        public bool SanitizeDuringSelfTest
        {
            get { return _sanitizeDuringSelfTest; }
            set
            {
                if (_sanitizeDuringSelfTest != value)
                {
                    _sanitizeDuringSelfTest = value;
                    OnPropertyChanged("SanitizeDuringSelfTest");
                }
            }
        }
        public int SanitizationTimeInMinutes
        {
            get { return _sanitizationTimeInMinutes; }
            set
            {
                if (_sanitizationTimeInMinutes != value)
                {
                    _sanitizationTimeInMinutes = value;
                    OnPropertyChanged("SanitizationTimeInMinutes");
                }
            }
        }
        public int StartupSanitizationTimeInMinutes
        {
            get { return _startupSanitizationTimeInMinutes; }
            set
            {
                if (_startupSanitizationTimeInMinutes != value)
                {
                    _startupSanitizationTimeInMinutes = value;
                    OnPropertyChanged("StartupSanitizationTimeInMinutes");
                }
            }
        }
        public int SanitizationTreatmentTimeInMinutes
        {
            get { return _sanitizationTreatmentTimeInMinutes; }
            set
            {
                if (_sanitizationTreatmentTimeInMinutes != value)
                {
                    _sanitizationTreatmentTimeInMinutes = value;
                    OnPropertyChanged("SanitizationTreatmentTimeInMinutes");
                }
            }
        }
        /// <summary>
        /// Paired with SanitizationTreatmentTimeInMinutes. The check runs on every set, even when
        /// the text is unchanged. Example: with a treatment time of 30, "30" passes, while "030" or
        /// "abc" raise the treatment property again and show the error. Raising the integer
        /// property lets bound views read the integer value again.
        /// </summary>
        public string DefaultSanitizationTimeInput
        {
            get { return _defaultSanitizationTimeInput; }
            set
            {
                if (_defaultSanitizationTimeInput != value)
                {
                    _defaultSanitizationTimeInput = value;
                    OnPropertyChanged("DefaultSanitizationTimeInput");
                }
                if (value != SanitizationTreatmentTimeInMinutes.ToString())
                {
                    OnPropertyChanged("SanitizationTreatmentTimeInMinutes");
                    var message = string.Format(Resources.SanitizeSettingsUnacceptableValueMessage, value);
                    Tools.ShowMessage(DialogService, message, Resources.InvalidValueTilte, System.Windows.MessageBoxImage.Error, null);
                }
            }
        }
        public string PostSanitizationTimeInput
        {
            get { return _postSanitizationTimeInput; }
            set
            {
                if (_postSanitizationTimeInput != value)
                {
                    _postSanitizationTimeInput = value;
                    OnPropertyChanged("PostSanitizationTimeInput");
                }
                // Same check, against SanitizationTimeInMinutes.
                if (value != SanitizationTimeInMinutes.ToString())
                {
                    OnPropertyChanged("SanitizationTimeInMinutes");
                    var message = string.Format(Resources.SanitizeSettingsUnacceptableValueMessage, value);
                    Tools.ShowMessage(DialogService, message, Resources.InvalidValueTilte, System.Windows.MessageBoxImage.Error, null);
                }
            }
        }
        public string StartupSanitizationTimeInput
        {
            get { return _startupSanitizationTimeInput; }
            set
            {
                if (_startupSanitizationTimeInput != value)
                {
                    _startupSanitizationTimeInput = value;
                    OnPropertyChanged("StartupSanitizationTimeInput");
                }
                // Same check, against StartupSanitizationTimeInMinutes.
                if (value != StartupSanitizationTimeInMinutes.ToString())
                {
                    OnPropertyChanged("StartupSanitizationTimeInMinutes");
                    var message = string.Format(Resources.SanitizeSettingsUnacceptableValueMessage, value);
                    Tools.ShowMessage(DialogService, message, Resources.InvalidValueTilte, System.Windows.MessageBoxImage.Error, null);
                }
            }
        }

        /// <summary>
        /// The values are copied onto the settings object and the pending flags are cleared before
        /// storing. If StoreObject throws, those in-memory changes remain, the audit record is not
        /// written, and the error is shown.
        /// </summary>
        public override void Save()
        {
            var Sanitize = Managers.SettingsHelper.SanitizeSettings;
            Sanitize.SanitizationTimeInMinutes = SanitizationTimeInMinutes;
            Sanitize.SanitizeAfterExtraction = SanitizeAfterExtraction;
            Sanitize.SanitizeDuringSelfTest = SanitizeDuringSelfTest;
            Sanitize.StartupSanitizationTimeInMinutes = StartupSanitizationTimeInMinutes;
            Sanitize.SanitizationTreatmentTimeInMinutes = SanitizationTreatmentTimeInMinutes;
            // Modifying settings does not require Ares restart if not enabling sanitization
            // therefore we reset the pending flag for any sanitization setting we have modified
            if (!SanitizeDuringSelfTest)
            {
                // The flag is cleared only when the switch is off; turning a switch on leaves its
                // pending flag as it was.
                Managers.IsSanitizationAfterStartupPending = false;
            }
            if (!SanitizeAfterExtraction)
            {
                Managers.IsSanitizationAfterExtractionPending = false;
            }

            try
            {
                Managers.StorageHelper.StoreObject(Sanitize);
                CreateAuditRecord(Resources.SanitizationUpdated, Sanitize.ToAuditString(), Valvabex.Generics.Business.AuditItemOperationResult.Success);
            }
            catch (Exception ex)
            {

                ShowError(Resources.FailedToStoreSettings, ex);
                return;
            }
        }

        /// <summary>
        /// Goes through the setters, so a value that differs from the current one raises
        /// PropertyChanged. The three text input properties are not set here.
        /// </summary>
        public override void Load()
        {
            var Sanitize = Managers.SettingsHelper.SanitizeSettings;
            SanitizationTimeInMinutes = Sanitize.SanitizationTimeInMinutes;
            SanitizeAfterExtraction = Sanitize.SanitizeAfterExtraction;
            SanitizeDuringSelfTest = Sanitize.SanitizeDuringSelfTest;
            StartupSanitizationTimeInMinutes = Sanitize.StartupSanitizationTimeInMinutes;
            SanitizationTreatmentTimeInMinutes = Sanitize.SanitizationTreatmentTimeInMinutes;
        }

        public override bool HasErrors()
        {
            // && binds tighter than ||, so each time counts only when its switch is on. The
            // integers are compared with 0.01, so any value of 0 or less is an error. Example:
            // SanitizeAfterExtraction on with a time of 0 gives true; with the switch off, the
            // same time is ignored.
            return (SanitizeAfterExtraction && SanitizationTimeInMinutes < 0.01 || SanitizeDuringSelfTest && StartupSanitizationTimeInMinutes < 0.01);
        }
    }
}
