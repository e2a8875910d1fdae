/*
 * Lists the saved sample report templates and sends the user on to edit, create, run or delete
 * one. Each call to OnActivated clears the selection and gives a new database context to
 * ReadReportTemplate, which loads the templates on a BackgroundWorker behind a busy dialog and
 * fills the bound ReportTemplates collection when the worker completes. The commands act on
 * SelectedSampleReportTemplate. Edit and run navigate with its Content as the template, new
 * navigates with null, and delete removes the underlying ReportTemplate and then reloads the list
 * through ReadReportTemplate. Most failures are caught and shown in dialogs.
 */
using Valvabex.Portal.Model;
using Valvabex.Portal.Repository;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.Portal.UI.ViewModels
{
    /// <summary>
    /// View model for the template list: loads templates from the database and lets the user edit,
    /// create, delete or run one.
    /// </summary>
    public class PortalSampleReportTemplatesViewModel : PortalViewModelBase
    {
        public PortalSampleReportTemplatesViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
         : base(navigationController, dialogService)
        {
            Title = Properties.Resources.PortalSampleReportsViewTitle;
        }

        /// <summary>
        /// Reloads the template list on every call, using a new context from CreateContext.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            try
            {
                // Clears the selection before reloading so no container from the old list stays
                // selected.
                SelectedSampleReportTemplate = null;
                // The same context is later used by the worker thread that ReadReportTemplate
                // starts.
                DatabaseContext context = CreateContext();
                // ReadReportTemplate returns as soon as the worker starts, so query errors reach
                // its completed handler rather than the catch below.
                ReadReportTemplate(context);
            }
            catch (Exception e)
            {
                Logger.Error("Error while loading report templates", e);
                ShowError("Error while loading report templates", e);
            }
        }

        #region Props

        private SelectableObservableCollection<SampleReportTemplateViewModel> _reportTemplates;
        public SelectableObservableCollection<SampleReportTemplateViewModel> ReportTemplates
        {
            get
            {
                // Created lazily on first read, so the getter never returns null and
                // ReadReportTemplate can add to it without a prior set.
                if (_reportTemplates == null)
                    _reportTemplates = new SelectableObservableCollection<SampleReportTemplateViewModel>();
                return _reportTemplates;
            }
        }

        private SelectableContainer<SampleReportTemplateViewModel> _selectedReportTemplate;
        public SelectableContainer<SampleReportTemplateViewModel> SelectedSampleReportTemplate
        {
            get { return _selectedReportTemplate; }

            set
            {
                if (_selectedReportTemplate != value)
                {
                    _selectedReportTemplate = value;
                    // Setting null raises only IsSelectedSampleReportTemplate, not
                    // SelectedSampleReportTemplate.
                    if (_selectedReportTemplate != null)
                        OnPropertyChanged("SelectedSampleReportTemplate");
                    // Raised on every change, null included, so bindings on it refresh when
                    // OnActivated clears the selection.
                    OnPropertyChanged("IsSelectedSampleReportTemplate");
                }
            }
        }

        private bool _isWaiting;

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set
            {
                if (_isWaiting != value)
                {
                    _isWaiting = value;
                    OnPropertyChanged("IsWaiting");
                }
            }
        }

        #endregion Props

        #region Functions

        /// <summary>
        /// Loads every template in the background into a separate collection. The collection is
        /// passed to ReportTemplates only when the worker finishes, so the bound collection is
        /// changed only in the completed handler.
        /// </summary>
        private void ReadReportTemplate(DatabaseContext context)
        {
            // The repository wraps the caller's context and is then used inside DoWork, so the
            // context is in use off the calling thread until the worker ends.
            SampleReportTemplateRepository repository = new SampleReportTemplateRepository(context);

            // Both handlers capture this local: the worker only adds to it, and the completed
            // handler only reads it.
            SelectableObservableCollection<SampleReportTemplateViewModel> reportTemplates = new SelectableObservableCollection<SampleReportTemplateViewModel>();

            var bw = new BackgroundWorker { WorkerSupportsCancellation = false };
            bw.DoWork += (s, e) =>
            {
                // The worker uses the context passed in by the caller; nothing here disposes it.
                foreach (SampleReportTemplate reportTemplate in repository.GetAll())
                {
                    // Each template is wrapped twice, first in a view model and then in a
                    // selectable container for the list.
                    SampleReportTemplateViewModel viewModel = new SampleReportTemplateViewModel(reportTemplate);
                    reportTemplates.Add(new SelectableContainer<SampleReportTemplateViewModel>(viewModel));
                }
            };

            bw.ProgressChanged += (s, e) =>
            {

            };

            // When the worker is started from the UI thread, BackgroundWorker raises this handler
            // back on that thread, so the bound collection and the dialogs are touched there.
            bw.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    // Only the message text is shown here, and this error is not sent to Logger as
                    // the other failures in this class are.
                    DialogService.ShowMessageBox(e.Error.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, this);
                }
                else
                {
                    // The rows are copied to the bound collection only on success; on an error it
                    // keeps its earlier contents.
                    ReportTemplates.AddRange(reportTemplates, true, true);
                }

                // Called after both branches, so the busy dialog closes whatever the outcome, once
                // any error message box call has returned.
                DialogService.CloseBusyIndicator();
            };

            bw.RunWorkerAsync();
            // The busy dialog opens after the worker starts, and the completed handler closes it.
            DialogService.DisplayDialogBox(DialogStatus.Pending, "", "Loading...", true, this);
        }

        #endregion Functions

        #region Commands

        private ICommand _createNewSampleReportCommand;
        /// <summary>
        /// One command serves both actions: the parameter string "edit" or "new" picks which, and
        /// the comparison is made case-insensitive through ToLower.
        /// </summary>
        public ICommand CreateNewEditSampleReportTemplateCommand
        {
            get
            {
                // Built once and cached, so bindings get the same command instance on every read.
                if (_createNewSampleReportCommand == null)
                    _createNewSampleReportCommand = new RelayCommand(p => ExecuteCreateNewEditSampleReportTemplate(p), p => CanExecuteCreateNewEditSampleReportTemplate(p));
                return _createNewSampleReportCommand;
            }
        }

        public virtual bool CanExecuteCreateNewEditSampleReportTemplate(object parameter)
        {
            // Every branch returns true, so the command is always enabled. A null parameter throws
            // here on ToString.
            if (parameter.ToString().ToLower() == "edit")
            {
                return true;
            }
            else if (parameter.ToString().ToLower() == "new")
            {
                return true;
            }
            return true;
        }

        public virtual void ExecuteCreateNewEditSampleReportTemplate(object parameter)
        {
            try
            {
                // Any parameter other than "edit" or "new" matches neither branch, so nothing
                // happens and no error is shown.
                if (parameter.ToString().ToLower() == "edit")
                {
                    // Edit passes the selected template; with nothing selected this throws and the
                    // catch below reports it.
                    NavigationController.NavigateTo(new PortalNavigationParameterBase("PortalEditSampleReportPage")
                    {
                        SampleReportTemplate = SelectedSampleReportTemplate.Content
                    });
                }
                // This is a separate if rather than an else, but one string cannot equal both
                // "edit" and "new", so at most one navigation happens.
                if (parameter.ToString().ToLower() == "new")
                {
                    // A null template tells the edit page to create a new one.
                    NavigationController.NavigateTo(new PortalNavigationParameterBase("PortalEditSampleReportPage")
                    {
                        SampleReportTemplate = null
                    });
                }
            }
            catch (Exception e)
            {
                ShowError("CreateNewSampleReportCommand failed", e);
            }
        }

        private ICommand _proceedReportCommand;
        public ICommand ProceedReportCommand
        {
            get
            {
                if (_proceedReportCommand == null)
                    _proceedReportCommand = new RelayCommand(p => ExecuteProceedReportCommand(p), p => CanExecuteProceedReportCommand(p));
                return _proceedReportCommand;
            }
        }

        public virtual bool CanExecuteProceedReportCommand(object parameter)
        {
            // Always enabled; a missing selection makes the Content access throw inside
            // ExecuteProceedReportCommand, where the try catches it.
            return true;
        }

        public virtual void ExecuteProceedReportCommand(object parameter)
        {
            try
            {
                // If nothing is selected, for example right after OnActivated, reading Content
                // throws, the catch shows the error and no navigation happens.
                NavigationController.NavigateTo(new PortalNavigationParameterBase("PortalReportPage")
                {
                    SampleReportTemplate = SelectedSampleReportTemplate.Content
                });
            }
            catch (Exception e)
            {
                ShowError("ProceedReportCommand failed", e);
            }
        }

        private ICommand _deleteSampleReportTemplateCommand;
        public ICommand DeleteSampleReportTemplateCommand
        {
            get
            {
                if (_deleteSampleReportTemplateCommand == null)
                    _deleteSampleReportTemplateCommand = new RelayCommand(p => ExecuteDeleteSampleReportTemplate(p), p => CanExecuteDeleteSampleReportTemplate(p));
                return _deleteSampleReportTemplateCommand;
            }
        }

        public virtual bool CanExecuteDeleteSampleReportTemplate(object parameter)
        {
            // Always enabled; ExecuteDeleteSampleReportTemplate itself returns when nothing is
            // selected.
            return true;
        }

        public virtual void ExecuteDeleteSampleReportTemplate(object parameter)
        {
            // With no selection there is nothing to delete, so it returns before any prompt.
            if (SelectedSampleReportTemplate == null)
                return;
            // The template name is passed as the first format argument to the confirmation text
            // from the resources.
            string message = string.Format(Properties.Resources.DeleteReportSampleTemplateMessage, SelectedSampleReportTemplate.Content.Name);
            string title = Properties.Resources.Warning;

            // Returns early unless the user confirms, so nothing is deleted on cancel or close.
            if (DialogService.ShowMessageBox(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, null, null, Properties.Resources.MessageDeleteButtonText, Properties.Resources.MessageCancelButtonText, this) != MessageBoxResult.Yes)
                return;

            try
            {
                DatabaseContext context = CreateContext();
                SampleReportTemplateRepository repository = new SampleReportTemplateRepository(context);
                // Removes the model object behind the view model, Content.ReportTemplate, and not
                // the list entry itself.
                repository.Remove(SelectedSampleReportTemplate.Content.ReportTemplate);
                // Reloads with the same context so the list reflects the deletion.
                ReadReportTemplate(context);
            }
            catch (Exception e)
            {
                // If Remove throws, the reload is skipped, so the list keeps its current rows.
                Logger.Error("Error while deleting report template", e);
                ShowError("Error while deleting report template", e);
            }
        }

        #endregion Commands
    }
}
