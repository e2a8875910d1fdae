using Valvabex.ClientCore;
using Valvabex.Protocols;
using SpreadsheetGear;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.ViewModels.Common
{
    /// <summary>
    /// This provides the ability to for the ClientCore (i.e. Valvabex.Objects which is 
    /// a PCL) Library to interact with the UI's host device (WPF or Universal Windows)
    /// </summary>
    public interface IRPCHost
    {
        /// <summary>
        /// Host services the ClientCore library calls back into for UI work.
        /// </summary>
        void ShowView(object content);
        string Caption { get; set; }
        void ShowMessage(string message);
        MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage icon);
        MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage icon, string okButtonText, string cancelButtonText, string yesButtonText, string noButtonText);
        void SetState(string key, object state);
        object GetState(string key);

        /// <summary>
        /// When executing a protocol (runCalb1, runCalm1, etc.) The main UI sets up information
        /// to understand when events complete, etc.. So the UI needs to create the Protocol Runner
        /// and can't use the ClientCore to create the Protocol Runner as it'll not know what to do
        /// </summary>
        ProtocolRunner CreateProtocolRunner(Protocol protocol);
        /// <summary>
        /// Context used to marshal callbacks onto the UI thread.
        /// </summary>
        SynchronizationContext Context { get; }
        void ReportStatus(string message);
        IWorkbook ReportExcel { get; }
        void TriggerProtocolRunEnded(string serialNumber);
        bool IsInstrumentBusy { get; set;  }
        void Abort();
    }
}
