/*
 * Edits one sample report template and saves it. Before navigation it asks the user about unsaved
 * changes. Saving is enabled only when the name, run type, export folder and pending changes allow
 * it; a save checks the name and folder characters, stores the template through a repository and
 * redirects to the sample reports page. The export folder can be picked in a directory dialog,
 * which writes its choice back to the same template. SelectedSampleReportTemplate must be set
 * before these members run, because each of them reads it without a null check.
 */
#region

using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.Portal.Repository;
using Valvabex.Portal.UI.Properties;
using Valvabex.Generics;

#endregion

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalEditSampleReportViewModel : PortalViewModelBase
    {
        private SampleReportTemplateViewModel _selectedSampleReportTemplate;
        private ICommand _saveSampleReportTemplateCommand;
        private ICommand _selectExportFolderCommand;


        public PortalEditSampleReportViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
        }

        public override bool CanDeactivate(NavigationCommandParameter parameter)
        {
            // A ChangesCount above zero means there are unsaved edits, so the result of the Yes/No
            // dialog is returned instead of the base rule.
            if (SelectedSampleReportTemplate.ChangesCount > 0)
                return this.DialogService.ShowYesNoMessageBox(Resources.EditSampleReportExitSave, this.Title, MessageBoxImage.Exclamation,
                                                       Resources.YesButtonText, Resources.NoButtonText, this);
            return base.CanDeactivate(parameter);
        }

        public SampleReportTemplateViewModel SelectedSampleReportTemplate
        {
            get { return _selectedSampleReportTemplate; }
            set
            {
                // Notification is raised only for a new, non-null value; assigning null stores it
                // without raising PropertyChanged.
                if (_selectedSampleReportTemplate != value)
                {
                    _selectedSampleReportTemplate = value;
                    if (_selectedSampleReportTemplate != null)
                    {
                        this.OnPropertyChanged("SelectedSampleReportTemplate");
                    }
                }
            }
        }

        public ICommand SaveSampleReportTemplateCommand
        {
            get
            {
                // The command is built once and the same instance is returned afterwards, so
                // bindings keep one object.
                if (_saveSampleReportTemplateCommand == null)
                {
                    _saveSampleReportTemplateCommand = new RelayCommand(p => ExecuteSaveSampleReportTemplateCommand(p), p => CanExecuteSaveSampleReportTemplateCommand(p));
                }
                return _saveSampleReportTemplateCommand;
            }
        }

        /// <summary>
        /// All four conditions must hold: a non-empty name, at least one of the three run types, a
        /// non-empty export folder, and ChangesCount above zero. For example, a complete template
        /// with ChangesCount 0 stays disabled.
        /// </summary>
        public virtual bool CanExecuteSaveSampleReportTemplateCommand(object parameter)
        {
            if (!string.IsNullOrEmpty(SelectedSampleReportTemplate.Name))
            {
                if (SelectedSampleReportTemplate.IsPreProcessingRunType || SelectedSampleReportTemplate.IsPostProcessingRunType || SelectedSampleReportTemplate.IsExtractionRunType)
                {
                    if (!string.IsNullOrEmpty(SelectedSampleReportTemplate.ExportFolder))
                    {
                        return SelectedSampleReportTemplate.ChangesCount > 0;
                    }
                }
            }
            return false;
        }

        public virtual void ExecuteSaveSampleReportTemplateCommand(object parameter)
        {
            try
            {
                // The name may hold only letters, digits, underscores and spaces, at most 25 of
                // them: "Run_A 1" passes, while "Run-A" fails on the hyphen. An exception from any
                // step lands in the catch below, which leaves ChangesCount unchanged and does not
                // navigate.
                Validations.IsTrue(SelectedSampleReportTemplate.ExportFolder.IndexOfAny(Path.GetInvalidPathChars()) == -1, "Export folder path contains invalid characters");
                Validations.IsTrue(SelectedSampleReportTemplate.Name.All(c=>Char.IsLetterOrDigit(c) || c.Equals('_') || c.Equals(' ')), "Template name contains invalid characters");
                Validations.IsTrue(SelectedSampleReportTemplate.Name.Length <= 25, "Template name is longer than 25 characters");

                // Column visibility is set on the template before its ReportTemplate is passed to
                // the repository.
                SelectedSampleReportTemplate.SetReportColumnsVisibility();
                new SampleReportTemplateRepository(CreateContext()).Save(SelectedSampleReportTemplate.ReportTemplate);
                this.ShowMessage(string.Format("Report Template '{0}' is saved", SelectedSampleReportTemplate.Name), TitleName);
                // ChangesCount is reset before the redirect, so CanDeactivate does not prompt
                // about changes that were just saved.
                SelectedSampleReportTemplate.ChangesCount = 0;
                base.NavigationController.NavigateTo(new PortalNavigationParameterBase("PortalSampleReportsPage", NavigationType.Redirect));
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error while saving report template", ex);
                this.ShowError("Error while saving report template", ex, "SAVE FAILED", false);
            }
        }

        public ICommand SelectExportFolderCommand
        {
            get
            {
                if (_selectExportFolderCommand == null)
                {
                    // The can-execute check always returns true, so folder selection is never
                    // disabled.
                    _selectExportFolderCommand = new RelayCommand(p => ExecuteSelectExportFolderCommand(p), p => CanExecuteSaveSelectExportFolderCommand(p));
                }
                return _selectExportFolderCommand;
            }
        }

        public virtual bool CanExecuteSaveSelectExportFolderCommand(object parameter)
        {
            return true;
        }

        public virtual void ExecuteSelectExportFolderCommand(object parameter)
        {
            DirectorySelectViewModel selectViewModel = new DirectorySelectViewModel(null);

            // The chosen path is copied only when the dialog returns true; a cancel leaves the
            // export folder as it was.
            if (this.DialogService.DisplayDialogBox(DialogStatus.Normal, "EXPORT FOLDER", selectViewModel, false, this))
            {
                this.SelectedSampleReportTemplate.ExportFolder = selectViewModel.SelectedPath;
            }

        }
    }
}
