/*
 * Helpers for the UI layer: a one-button message box, and a call that waits until the current
 * dispatcher has worked through its pending higher-priority work. ShowMessage is an extension
 * method on IDialogService.
 */
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Windows;

namespace Valvabex.Instruments.Ares
{

    public static class Tools
    {
        public static void ShowMessage(this IDialogService dialogService, string message, string caption, MessageBoxImage messageType, string buttonText = null)
        {
            // A null button text falls back to the localized OK text.
            if (buttonText == null)
            {
                buttonText = Properties.Resources.OkButtonText;
            }
            
            var provider = dialogService as Valvabex.UI.Common.DialogsProvider;
            if (provider != null)
                provider.ShowMessageBox(message, caption, MessageBoxButton.OK, messageType, buttonText, null, null, null, null);
            else
                dialogService.ShowMessageBox(message, caption, MessageBoxButton.OK, messageType);
        }

       
        public static void RefreshUI()
        {
            // Invoke blocks until the empty delegate runs at ContextIdle priority. By then the
            // dispatcher has processed queued work of higher priority, such as layout and
            // rendering.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(
                new Action(
                delegate { }),
                System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
