/*
 * Hosts a shared audit-records view model inside an Ares page. The constructor creates it with the
 * storage helper and export settings, sets page-specific texts and subscribes to its load events.
 * Each activation empties the list and starts a new read. When loading ends, the page title shows
 * the record count, and an aborted load shows a message.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;

    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Common;
    using Valvabex.UI.ViewModels.Dialogs;

    public class AresAuditRecordsViewModel : AresViewModelBase
    {
        #region Constructor

        public AresAuditRecordsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService,
                ManagersHelper managers, string exporFoldertPath, string volumeName)
                : base(navigationController, dialogService, managers)
        {
            // The title has no count until the first load completes and the loaded handler
            // rewrites it.
            Title = Resources.AuditRecordsPageTitle;

            if (this.AuditRecordsViewModel == null)
            {
                this.AuditRecordsViewModel = new AuditRecordsViewModel(navigationController, dialogService,
                    managers.StorageHelper, exporFoldertPath, volumeName);
            }

            // Set the texts that are customized
            this.AuditRecordsViewModel.AuditRecordDialogTitle = Resources.AuditRecordDialogTitle;
            this.AuditRecordsViewModel.AuditRecordExportedMessage = Resources.AuditRecordExportedMessage;
            this.AuditRecordsViewModel.ExportingAutitRecordsErrorMessage = Resources.ExportingAuditRecordsErrorMessage;
            this.AuditRecordsViewModel.ExportDialogCancelCommandContent = Resources.CancelButtonText;
            this.AuditRecordsViewModel.ExportFolderTitle = Resources.SettingsExportFolderTitle;

            // The handlers are attached once, in the constructor, so every read started later by
            // OnActivated reports through them.
            this.AuditRecordsViewModel.AuditRecordsLoaded += this.AuditRecordsViewModel_AuditRecordsLoaded;
            this.AuditRecordsViewModel.AuditRecordsLoadingFailed += this.AuditRecordsViewModel_AuditRecordsLoadingFailed;
        }

        #endregion           

        #region Methods

        private void AuditRecordsViewModel_AuditRecordsLoadingFailed(object sender, EventArgs e)
        {
            // Only a load that failed because the user asked the busy indicator to abort gets a
            // message; other failures show nothing from this page.
            if (this.AuditRecordsViewModel.BusyIndicator.AbortIsRequested)
            {
                this.ShowError(Resources.LoadingAbortedMessage, Resources.AuditRecordsPageTitle);
            }
        }

        private void AuditRecordsViewModel_AuditRecordsLoaded(object sender, EventArgs e)
        {
            // Puts the count of loaded records in front of the page title, e.g. 12 loaded records
            // give "12 " followed by the title text.
            this.Title = string.Format("{0} {1}", this.AuditRecordsViewModel.AuditRecords.Count, Resources.AuditRecordsPageTitle);
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            if (this.AuditRecordsViewModel != null)
            {
                // Records are read again on every activation, so the list and count stay current;
                // the list is cleared first, so records already shown are replaced.
                this.AuditRecordsViewModel.AuditRecords.Clear();
                this.AuditRecordsViewModel.ReadAuditRecordsAsync();
            }
        }
                
        public AuditRecordsViewModel AuditRecordsViewModel { get; set; }
        #endregion           
    }
}
