/*
 * Edits one export destination folder, chosen by an ExportType value, through a directory picker
 * view model. Setting ExportType reloads the picker's path from the shared export settings. Save
 * writes the picked path back to the matching settings field and persists the settings, and
 * HasErrors rejects the path when only existing folders are allowed. The constructor turns that
 * restriction on, so by default the dialog accepts only a folder that exists when it is checked.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;
    using System.IO;
    using Valvabex.Instruments.Ares.Services;

    public class ExportSettingsViewModel : AresSettingsDialogViewModelBase
    {
        #region fields
        /// <summary>
        /// Created on first read of DirectorySelectDataContext, so Load and Save never see null
        /// unless null is assigned through the setter.
        /// </summary>
        private DirectorySelectViewModel _directorySelectDataContext;

        private ExportType _exportType;
        #endregion


        public ExportSettingsViewModel(IViewModelsNavigation navigationController,
            IDialogService dialogService, Services.ManagersHelper managers, ExportType exportType)
            : base(navigationController, dialogService, managers)
        {
            Title = Properties.Resources.SettingsExportFolderTitle;
            SelectExistingPathOnly = true;
            // Assigning through the property rather than the field is what triggers the first
            // Load; a value equal to the field's current one changes nothing and loads nothing.
            ExportType = exportType;
        }

        #region properties
        public DirectorySelectViewModel DirectorySelectDataContext
        {
            get
            {
                if (_directorySelectDataContext == null)
                {
                    _directorySelectDataContext = new DirectorySelectViewModel();
                }
                return _directorySelectDataContext;
            }
            set
            {
                if (_directorySelectDataContext != value)
                {
                    _directorySelectDataContext = value;
                    OnPropertyChanged("DirectorySelectDataContext");
                }
            }
        }

        public bool SelectExistingPathOnly { get; set; }

        public ExportType ExportType
        {
            get
            {
                return _exportType;
            }
            set
            {
                if (_exportType != value)
                {
                    // Kept so that overrides of OnExportTypeChanged can compare against the
                    // previous type.
                    var oldValue = _exportType;
                    _exportType = value;
                    OnExportTypeChanged(oldValue);
                    OnPropertyChanged("ExportType");
                }
            }
        }

        protected virtual void OnExportTypeChanged(ExportType oldValue)
        {
            Load();
        }

        #endregion

        #region methods

        public override void Save()
        {
            var settings = Managers.SettingsHelper.ExportSettings;
            switch(_exportType)
            {
                case ExportType.Logs:
                    settings.LogsExportPath = DirectorySelectDataContext.SelectedPath;
                    break;
                case ExportType.Reports:
                    // Reports store the same path in both the export path and the last-browsed
                    // path; Load reads back only ExportPath.
                    settings.LastBrowsedExportPath = settings.ExportPath = DirectorySelectDataContext.SelectedPath;
                    break;
                case ExportType.AutoExportReports:
                    settings.AutoExportPath = DirectorySelectDataContext.SelectedPath;
                    break;
            }
            // Runs for every type, including one with no matching case, where nothing was changed
            // beforehand.
            Managers.SettingsHelper.Save();
        }

        public override void Load()
        {
            var settings = Managers.SettingsHelper.ExportSettings;
            switch (_exportType)
            {
                case ExportType.Logs:
                    DirectorySelectDataContext.SelectedPath = settings.LogsExportPath;
                    break;
                case ExportType.Reports:
                    DirectorySelectDataContext.SelectedPath = settings.ExportPath;
                    break;
                case ExportType.AutoExportReports:
                    DirectorySelectDataContext.SelectedPath = settings.AutoExportPath;
                    break;
                // Any other type leaves the picker's current path as it is.
                default:
                    break;
            }
        }

        public override bool HasErrors()
        {
            // With the restriction off, any path counts as valid, even an empty one.
            if (!SelectExistingPathOnly)
            {
                return false;
            }
            // For example, "   " fails the whitespace test, and a path to a folder that no longer
            // exists fails Directory.Exists; both report an error.
            return string.IsNullOrWhiteSpace(DirectorySelectDataContext.SelectedPath) || !Directory.Exists(DirectorySelectDataContext.SelectedPath);
        }
        #endregion
    }
}
