/*
 * Base for the portal view models: it keeps the dialog service, shows information messages and
 * builds database contexts from stored connection settings.
 */
using Valvabex.Portal.Repository;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Windows;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalViewModelBase : NavigationItemViewModel
    {
        public const string TitleName = "PORTAL ACCESS";

        public PortalViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            DialogService = dialogService;
        }

        /// <summary>
        /// Shows an information box with a single OK button, owned by this view model.
        /// </summary>
        protected void ShowMessage(string message, string title = "PORTAL ACCESS")
        {
            DialogService.ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Information, this);
        }

        /// <summary>
        /// Does nothing here, so subclasses can override it.
        /// </summary>
        protected virtual void OnKeyboardExecuted(string propertyName, string value)
        {

        }

        /// <summary>
        /// Wraps any failure in an Exception carrying a connection message, keeping the original as
        /// the inner exception. If Load returns null, a null connection string is passed to
        /// DatabaseContext.
        /// </summary>
        protected DatabaseContext CreateContext()
        {
            DatabaseContext context = null;
            try
            {
                context = new DatabaseContext(new Repository.SqlConnectionDataRepository()?.Load()?.BuildConnectionString());
            }
            catch (Exception e)
            {

                throw new Exception("Cannot connect to the database, please check your connection settings", e);
            }

            return context;

        }
    }
}
