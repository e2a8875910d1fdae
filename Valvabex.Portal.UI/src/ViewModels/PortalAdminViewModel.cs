/*
 * Backs a settings screen that edits SQL Server connection parameters, stores them and checks them
 * against the database. Activation loads the stored values through m_repository and reads the
 * entry assembly's product version, and deactivation saves the current values back. Both commands
 * build a SqlConnectionData from the current properties and turn it into a connection string. They
 * then run the database call on a BackgroundWorker while a busy indicator is shown, and report the
 * result or the error when the worker completes. One rule, CanExecuteTestConnection, enables both
 * commands.
 */
using Valvabex.Generics.Extensions;
using Valvabex.Portal.Repository;
using Valvabex.Portal.UI.Repository;
using Valvabex.UI.ViewModels;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalAdminViewModel : PortalViewModelBase
    {
        /// <summary>
        /// One instance serves both Load and Save of the stored parameters, while the commands
        /// build a fresh SchemaChangeRepository on each call from the current values.
        /// </summary>
        private readonly SqlConnectionDataRepository m_repository = new SqlConnectionDataRepository();

        public PortalAdminViewModel(Valvabex.UI.ViewModels.IViewModelsNavigation navigationController, Valvabex.UI.ViewModels.Dialogs.IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            Title = "SETTINGS";
            TestConnectionCommand = new RelayCommand(ExecuteTestConnectionCommand, CanExecuteTestConnection);
            GetVersionCommand = new RelayCommand(ExecuteGetVersionCommand, CanExecuteGetVersion);
        }

        #region Properties

        public string ServerName { get; set; }
        public string SoftwareRevisionString { get; set; }
        public string SoftwareVersionString { get; set; }

        public string Database { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public bool IntegratedSecurity { get; set; }

        public ICommand TestConnectionCommand { get; }
        public ICommand GetVersionCommand { get; }

        #endregion

        #region Command handlers

        /// <summary>
        /// Requires a server and a database name. With integrated security nothing more is needed,
        /// otherwise a non-blank user name is required, and Password is never checked. Example:
        /// ServerName "srv", Database "db", IntegratedSecurity false and UserName " " give false.
        /// </summary>
        bool CanExecuteTestConnection(object parameter)
        {
            if (string.IsNullOrWhiteSpace(ServerName) || string.IsNullOrWhiteSpace(Database))
            {
                return false;
            }

            if (IntegratedSecurity)
            {
                return true;
            }

            return !string.IsNullOrWhiteSpace(UserName);
        }

        /// <summary>
        /// Delegates to the test-connection rule, so both commands are enabled and disabled
        /// together.
        /// </summary>
        bool CanExecuteGetVersion(object parameter)
        {
            return CanExecuteTestConnection(null);
        }

        void ExecuteTestConnectionCommand(object parameter)
        {
            
            var worker = new BackgroundWorker();
            // An exception thrown by TestConnection on the worker thread is caught by
            // BackgroundWorker and arrives in the completion handler as a.Error instead of
            // propagating.
            worker.DoWork += (s, a) => { TestConnection(); };
            worker.RunWorkerCompleted += (s, a) =>
            {
                // The indicator is closed first on both outcomes, before the success box or the
                // error is shown.
                DialogService.CloseBusyIndicator();

                if (a.Error == null)
                {
                    DialogService.ShowMessageBox("Success", "CONNECTION", MessageBoxButton.OK, MessageBoxImage.Information, this);
                    return;
                }

                ShowErrorDetails("Test Connection failed", a.Error);
            };
            worker.RunWorkerAsync();
            // The worker is started before this indicator opens, and the completion handler above
            // closes it.
            DialogService.DisplayDialogBox(Valvabex.UI.ViewModels.Dialogs.DialogStatus.BusyIndicator, "", "Connecting...", true, this);
        }

        #endregion

        private void TestConnection()
        {
            // Reads the properties when the worker runs, so the test uses whatever is entered at
            // that moment rather than the values last written by Save.
            var repository = new SchemaChangeRepository(new DatabaseContext(CreateSqlConnectionData().BuildConnectionString()));
            repository.TestConnection();
        }

        /// <summary>
        /// Snapshots the current properties, and the password goes through EncryptPassword instead
        /// of being assigned directly.
        /// </summary>
        private SqlConnectionData CreateSqlConnectionData()
        {
            var data = new SqlConnectionData
            {
                ServerName = ServerName,
                Database = Database,
                UserName = UserName ?? string.Empty,
                IntegratedSecurity = IntegratedSecurity,
            };

            // With no user name or password entered, the data carries empty ones.
            data.EncryptPassword(Password?.GetString() ?? string.Empty);

            return data;
        }

        /// <summary>
        /// Called from OnDeactivated, and any failure is reported to the user and caught here, so a
        /// failed save does not stop the deactivation.
        /// </summary>
        void Save()
        {
            try
            {
                var data = CreateSqlConnectionData();
                m_repository.Save(data);
            }
            catch (Exception e)
            {
                ShowErrorDetails("Failed to save connection parameters", e);
            }
        }

        void Load()
        {
            FileVersionInfo version = FileVersionInfo.GetVersionInfo((System.Reflection.Assembly.GetEntryAssembly().Location));

            this.SoftwareVersionString = string.Format("{0}.{1}.{2}",
                version.ProductMajorPart,
                version.ProductMinorPart,
                version.ProductBuildPart);

            this.SoftwareRevisionString = string.Format("{0}", version.ProductPrivatePart);

            try
            {
                var data = m_repository.Load();
                if (data == null)
                {
                    // With nothing stored, the fields keep their current values.
                    return;
                }

                ServerName = data.ServerName;
                Database = data.Database;
                UserName = data.UserName;
                IntegratedSecurity = data.IntegratedSecurity;

                // Password is replaced only when an encrypted value is stored; otherwise the
                // previous Password stays.
                if (data.EncryptedPassword != null)
                {
                    Password = data.DecryptPassword().ToCharArray().PopulateFrom();
                }

            }
            catch (Exception e)
            {
                ShowError("Failed to load connection parameters", e);
            }
        }

        protected override void OnActivated()
        {
            // Stored values are read before the base activation runs.
            Load();
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            // Saving on every deactivation keeps edits when the user leaves the screen, with no
            // separate save command.
            Save();
            base.OnDeactivated();
        }

        void ExecuteGetVersionCommand(object parameter)
        {

            var worker = new BackgroundWorker();
            // The text travels back through a.Result, so the completion handler can display it.
            worker.DoWork += (s, a) => { a.Result = GetVersion(); };
            worker.RunWorkerCompleted += (s, a) =>
            {
                DialogService.CloseBusyIndicator();
                // Reading a.Result while a.Error is set would rethrow the error, so this branch
                // returns before Result is touched.
                if (a.Error != null)
                {
                    ShowErrorDetails("Failed to get version", a.Error);
                    return;
                }

                ShowMessage(a.Result.ToString(), "PORTAL VERSION");
            };
            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(Valvabex.UI.ViewModels.Dialogs.DialogStatus.BusyIndicator, "", "Getting Version...", true, this);
        }

        private string GetVersion()
        {
            var repository = new SchemaChangeRepository(new DatabaseContext(CreateSqlConnectionData().BuildConnectionString()));
            var data = repository.GetSqlServerVersion();
            // Picks the row with the highest PortalVersion, and PortalRevision plays no part in
            // the ordering. Among equal versions the last in GetAll order wins, and an empty
            // result makes Last throw, which reaches the completion handler as "Failed to get
            // version". Example: rows 3.1 and 4.0 yield "Schema Version: 4.0".
            var version = repository.GetAll().OrderBy(v => v.PortalVersion).Last();

            // Uses the first column of the first row returned by GetSqlServerVersion.
            string sqlVersion = $@"Database: {data.Rows[0].ItemArray[0]}";
            string portalVersion = $@"Schema Version: {version.PortalVersion}.{version.PortalRevision}";

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(portalVersion);
            // The blank line separates the schema line from the database line in the message box.
            builder.AppendLine("");
            builder.AppendLine(sqlVersion);
            
            return builder.ToString();
        }

        /// <summary>
        /// Removes one level of wrapping: an exception with an inner exception is reported as that
        /// inner one, and deeper nesting is left as it is.
        /// </summary>
        void ShowErrorDetails(string message, Exception e)
        {
            if (e.InnerException != null)
            {
                e = e.InnerException;
            }

            ShowError(message, e);
        }
    }
}
