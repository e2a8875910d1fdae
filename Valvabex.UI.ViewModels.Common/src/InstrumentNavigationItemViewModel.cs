/*
 * Base for navigation pages that work with one instrument. While the page is active, it relays the
 * instrument's busy, product and equipment change events to virtual hooks. CreateSessionIfNeeded
 * opens a session when none exists. It waits for account initialization and then for session
 * creation, each on a background worker behind a busy dialog, then reloads the product and runs
 * startup checks that may end the session again. ExecuteProtocol and RunProtocolNoAbort build on
 * it: they look up a protocol by name, run it behind a busy dialog and return whether it
 * completed.
 */
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.Security.Accounts;
using Valvabex.Security.Authorization;
using Valvabex.UI.ViewModels.Common.Properties;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.ComponentModel;
using System.Windows;

namespace Valvabex.UI.ViewModels.Common
{
    public class InstrumentNavigationItemViewModel : NavigationItemViewModel
    {
        public InstrumentNavigationItemViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument) : base(navigationController, dialogService)
        {
            Instrument = instrument;
        }
        /// <summary>
        /// Instrument events are subscribed only while the page is active; OnDeactivated removes
        /// the same three handlers.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            SubscribeToInstrumentEvents();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            UnsubscribeFromInstrumentEvents();
        }

        public InstrumentViewModel.InstrumentViewModel Instrument { get; protected set; }

        /// <summary>
        /// Refreshes the instrument's product from storage. Any exception is shown through
        /// ShowError rather than propagated, so callers must check Instrument.Product afterwards.
        /// </summary>
        protected void ReloadProduct()
        {
            try
            {
                Instrument.ReloadProduct();
            }
            catch (Exception ex)
            {

                string msg = "Properties.Resources.ProductRetreiveErrorMessage";
                ShowError(msg, ex);
            }
        }

        /// <summary>
        /// Returns true at once when a session already exists. Otherwise each step below runs on a
        /// worker while a busy dialog is shown. The worker's completion handler closes the dialog
        /// and stores any exception, which is rethrown once the dialog returns. Every exception
        /// ends in OnCreateSessionError and a false result.
        /// </summary>
        public bool CreateSessionIfNeeded()
        {
            if (Instrument.IsConnected)
                return true;

            try
            {
                Exception sessionCreationError = null;
                BackgroundWorker initializeWorker = new BackgroundWorker();
                initializeWorker.DoWork += (s, e) =>
                {
                    AccountManager.WaitForInitialization();
                };
                initializeWorker.RunWorkerCompleted += (s, e) =>
                {
                    DialogService.CloseBusyIndicator();
                    sessionCreationError = e.Error;
                };
                initializeWorker.RunWorkerAsync();
                // The error check right after this call reads the value set in RunWorkerCompleted,
                // so it depends on DisplayDialogBox not returning until CloseBusyIndicator has
                // closed the busy box.
                DialogService.DisplayDialogBox(
                                DialogStatus.Busy,
                                "",
                                Properties.Resources.InitializingValvabexAccounts,
                                true);

                if (sessionCreationError != null)
                    throw sessionCreationError;

                // sessionCreationError is reused. The check above guarantees it is null here, so a
                // non-null value after the next dialog comes from session creation.
                BackgroundWorker createSessionWorker = new BackgroundWorker();
                createSessionWorker.DoWork += (s, e) =>
                {
                    Instrument.Connection.CreateSession();
                };
                createSessionWorker.RunWorkerCompleted += (s, e) =>
                {
                    DialogService.CloseBusyIndicator();
                    sessionCreationError = e.Error;
                };
                createSessionWorker.RunWorkerAsync();
                DialogService.DisplayDialogBox(
                                DialogStatus.Busy,
                                "",
                                "Connecting...",
                                true);

                if (sessionCreationError != null)
                    throw sessionCreationError;

                ReloadProduct();
                // ReloadProduct swallows its own errors, so a null product here means it could not
                // be read; the new session is ended and false returned.
                if (Instrument.Product == null)
                {
                    Instrument.Connection.TerminateSession();
                    return false;
                }
                WarnOnDiscoveryErrors();
                // The session is ended only when the payload check returns false and
                // CheckForCorruptPayload also returns true; otherwise the flow goes on to the
                // protocol error check.
                if (!Instrument.Product.CheckAndBackupPayloadToFile(Logger)
                    && CheckForCorruptPayload(Instrument.Product.RuntimeProperties))
                {
                    Instrument.Connection.TerminateSession();
                }

                if (ProcessStartupProtocolErrors())
                {
                    Instrument.Connection.TerminateSession();
                }
                // Reports the connection state after the checks above, which may have terminated
                // the session, rather than assuming success.
                return Instrument.IsConnected;
            }
            catch(InstrumentNotFoundException exception)
            {
                OnCreateSessionError(exception);
                return false;
            }
            catch (Exception ex)
            {
                OnCreateSessionError(ex);
                return false;
            }
        }

        protected virtual void OnCreateSessionError(Exception exception)
        {
            DialogService.ShowMessageBox(exception.Message, "Information", MessageBoxButton.OK, MessageBoxImage.Information, this);
        }

        /// <summary>
        /// Logs and shows only the first error message and returns true when the product's runtime
        /// properties carry any. For example, ErrorMessages of ["A","B"] logs and shows "A" and
        /// returns true. A null product, or a null or empty list, returns false and leaves the
        /// session open.
        /// </summary>
        protected virtual bool ProcessStartupProtocolErrors()
        {
            if(Instrument.Product == null)
            {
                return false;
            }
            var devMessages = Instrument.Product.RuntimeProperties.ErrorMessages;
            if (devMessages == null || devMessages.Length == 0)
                return false;

            Logger.ErrorFormat("Startup protocol error: {0}", devMessages[0]);
            var message = string.Format("Startup procedure has failed: {0}Device is currently disconnected.", devMessages[0]);
            DialogService.ShowMessageBox(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, this);

            return true;
        }

        /// <summary>
        /// Scans DiscoveryMessages the same way ProcessStartupProtocolErrors scans error messages.
        /// It only warns with the first entry and never affects the session.
        /// </summary>
        protected virtual void WarnOnDiscoveryErrors()
        {
            if (Instrument.Product == null)
            {
                return;
            }
            var devMessages = Instrument.Product.RuntimeProperties.DiscoveryMessages;
            if (devMessages == null || devMessages.Length == 0)
                return;

            Logger.ErrorFormat("Discovery error: {0}", devMessages[0]);
            var message = string.Format("An error occurred. Please contact Valvabex Service. {0}", devMessages[0]);
            DialogService.ShowMessageBox(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning, this);
        }
        protected virtual void OnInstrumentProductChanged()
        {
        }

        protected virtual void OnInstrumentIsBusyChanged()
        {
        }

        protected virtual void OnInstrumentEquipmentChanged()
        {
        }

        /// <summary>
        /// Returns false both when storage finds nothing by that name (no message shown) and when
        /// retrieval throws (error shown); protocol is null in either case.
        /// </summary>
        protected bool TryRetrieveProtocol(string name, out Protocol protocol, Guid? parentID = null)
        {
            protocol = null;

            try
            {
                protocol = Instrument.Connection.StorageHelper.RetrieveObjectByName<Protocol>(name, parentID);
                return protocol != null;
            }
            catch (Exception ex)
            {
                ShowError("Failed to load protocol", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens a session first if needed and returns false with a null result when that fails.
        /// The RunEnded handler clears the busy flag and closes the busy dialog, which lets
        /// DisplayDialogBox below return. The run's status and result are copied out through
        /// locals.
        /// </summary>
        protected bool RunProtocolNoAbort(Protocol protocol, string message, out Result result, string title = null, bool showError = true)
        {
            result = null;
            if (!CreateSessionIfNeeded())
            {
                return false;
            }

            Result localResult = null;
            // Starts as Aborted, so the method returns false unless RunEnded has reported
            // Completed.
            ProtocolRunStatus localStatus = ProtocolRunStatus.Aborted;
            var runner = Instrument.Connection.CreateProtocolRunner(protocol);

            runner.RunEnded += (s, e) =>
            {
                Instrument.IsBusy = false;
                DialogService.CloseBusyIndicator();
                localStatus = e.RunInfo.Status;
                // The result is kept only for Completed runs, so result stays null for any other
                // status.
                if(localStatus == ProtocolRunStatus.Completed)
                {
                    localResult = e.Result;
                }
                // Aborted runs show their abort reason unless showError is false; other
                // non-completed statuses show nothing here.
                if (e.RunInfo.Status == ProtocolRunStatus.Aborted && showError)
                {
                    ShowError(e.RunInfo.AbortReason, title: title);
                }
            };
            runner.RunAsync();

            Instrument.IsBusy = true;
            Instrument.AddLogMessage (message);
            DialogService.DisplayDialogBox(
                            DialogStatus.Busy,
                            "",
                            message,
                            true,
                            this);
            // Logged after the busy dialog returns, so the "Ended." entry comes after the run has
            // ended.
            Instrument.AddLogMessage(message + " Ended.");

            result = localResult;

            return localStatus == ProtocolRunStatus.Completed;
        }

        /// <summary>
        /// Looks up the protocol by name, optionally under parentID, and runs it with the default
        /// title and error display, discarding the result. Returns true only when the run
        /// completed.
        /// </summary>
        protected bool ExecuteProtocol(string protocolName, string message, Guid? parentID = null)
        {
            Protocol protocol;

            if (!TryRetrieveProtocol(protocolName, out protocol, parentID))
            {
                return false;
            }

            Result result;
            return RunProtocolNoAbort(protocol, message, out result);
        }

        private void SubscribeToInstrumentEvents()
        {
            Instrument.IsBusyChanged += Instrument_IsBusyChanged;
            Instrument.ProductChanged += Instrument_ProductChanged;
            Instrument.EquipmentChanged += Instrument_EquipmentChanged;
        }

        private void UnsubscribeFromInstrumentEvents()
        {
            Instrument.IsBusyChanged -= Instrument_IsBusyChanged;
            Instrument.ProductChanged -= Instrument_ProductChanged;
            Instrument.EquipmentChanged -= Instrument_EquipmentChanged;
        }

        private void Instrument_IsBusyChanged(object sender, EventArgs e)
        {
            OnInstrumentIsBusyChanged();
        }

        private void Instrument_EquipmentChanged(object sender, EventArgs e)
        {
            OnInstrumentEquipmentChanged();
        }

        private void Instrument_ProductChanged(object sender, EventArgs e)
        {
            OnInstrumentProductChanged();
        }
    }
}
