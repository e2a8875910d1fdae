namespace Valvabex.UI.ViewModels.Common.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("Valvabex.UI.ViewModels.Common.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AbortDialogText
        {
            get { return ResourceManager.GetString("AbortDialogText", resourceCulture); }
        }

        public static string AuditRecordDialogTitle
        {
            get { return ResourceManager.GetString("AuditRecordDialogTitle", resourceCulture); }
        }

        public static string AuditRecordExportedMessage
        {
            get { return ResourceManager.GetString("AuditRecordExportedMessage", resourceCulture); }
        }

        public static string AuditRecordsPageTitle
        {
            get { return ResourceManager.GetString("AuditRecordsPageTitle", resourceCulture); }
        }

        public static string CancelingDialogText
        {
            get { return ResourceManager.GetString("CancelingDialogText", resourceCulture); }
        }

        public static string CloseButtonText
        {
            get { return ResourceManager.GetString("CloseButtonText", resourceCulture); }
        }

        public static string CommandAbortText
        {
            get { return ResourceManager.GetString("CommandAbortText", resourceCulture); }
        }

        public static string CommandCloseText
        {
            get { return ResourceManager.GetString("CommandCloseText", resourceCulture); }
        }

        public static string EnterValueTitle
        {
            get { return ResourceManager.GetString("EnterValueTitle", resourceCulture); }
        }

        public static string ErrorAbortingMessage
        {
            get { return ResourceManager.GetString("ErrorAbortingMessage", resourceCulture); }
        }

        public static string ErrorMessageTitle
        {
            get { return ResourceManager.GetString("ErrorMessageTitle", resourceCulture); }
        }

        public static string ErrorTitle
        {
            get { return ResourceManager.GetString("ErrorTitle", resourceCulture); }
        }

        public static string ExportAuditRecordsIndicatorMessage
        {
            get { return ResourceManager.GetString("ExportAuditRecordsIndicatorMessage", resourceCulture); }
        }

        public static string ExportingAbortedMessage
        {
            get { return ResourceManager.GetString("ExportingAbortedMessage", resourceCulture); }
        }

        public static string ExportingAutitRecordsErrorMessage
        {
            get { return ResourceManager.GetString("ExportingAutitRecordsErrorMessage", resourceCulture); }
        }

        public static string ExportMessageCloseButtonText
        {
            get { return ResourceManager.GetString("ExportMessageCloseButtonText", resourceCulture); }
        }

        public static string ExportMessageOpenFolderButtonText
        {
            get { return ResourceManager.GetString("ExportMessageOpenFolderButtonText", resourceCulture); }
        }

        public static string ExportMessageTitle
        {
            get { return ResourceManager.GetString("ExportMessageTitle", resourceCulture); }
        }

        public static string FailedToAbortMessage
        {
            get { return ResourceManager.GetString("FailedToAbortMessage", resourceCulture); }
        }

        public static string FailedToImportProtocol
        {
            get { return ResourceManager.GetString("FailedToImportProtocol", resourceCulture); }
        }

        public static string ImportedPackageMessage
        {
            get { return ResourceManager.GetString("ImportedPackageMessage", resourceCulture); }
        }

        public static string ImportedPackageTitle
        {
            get { return ResourceManager.GetString("ImportedPackageTitle", resourceCulture); }
        }

        public static string ImportMethodFileOpenDialogTitle
        {
            get { return ResourceManager.GetString("ImportMethodFileOpenDialogTitle", resourceCulture); }
        }

        public static string InitializingValvabexAccounts
        {
            get { return ResourceManager.GetString("InitializingValvabexAccounts", resourceCulture); }
        }

        public static string InvalidValueTilte
        {
            get { return ResourceManager.GetString("InvalidValueTilte", resourceCulture); }
        }

        public static string OperationAbortedMessage
        {
            get { return ResourceManager.GetString("OperationAbortedMessage", resourceCulture); }
        }

        public static string OperationAbortedTitle
        {
            get { return ResourceManager.GetString("OperationAbortedTitle", resourceCulture); }
        }

        public static string PackageOpenErrorMessage
        {
            get { return ResourceManager.GetString("PackageOpenErrorMessage", resourceCulture); }
        }

        public static string RetrievingAutitRecordsErrorMessage
        {
            get { return ResourceManager.GetString("RetrievingAutitRecordsErrorMessage", resourceCulture); }
        }

        public static string ReturnParametersMessage
        {
            get { return ResourceManager.GetString("ReturnParametersMessage", resourceCulture); }
        }

        public static string RpcAbortErrorCaption
        {
            get { return ResourceManager.GetString("RpcAbortErrorCaption", resourceCulture); }
        }

        public static string RpcAbortErrorMessage
        {
            get { return ResourceManager.GetString("RpcAbortErrorMessage", resourceCulture); }
        }

        public static string RunningTestTitle
        {
            get { return ResourceManager.GetString("RunningTestTitle", resourceCulture); }
        }

        public static string StatusColumnHeader
        {
            get { return ResourceManager.GetString("StatusColumnHeader", resourceCulture); }
        }

        public static string StepCompletedText
        {
            get { return ResourceManager.GetString("StepCompletedText", resourceCulture); }
        }

        public static string TriggerProtocolEnded
        {
            get { return ResourceManager.GetString("TriggerProtocolEnded", resourceCulture); }
        }

        public static string UpdateInstrumentCaption
        {
            get { return ResourceManager.GetString("UpdateInstrumentCaption", resourceCulture); }
        }

        public static string UpdateNVSParameterTitle
        {
            get { return ResourceManager.GetString("UpdateNVSParameterTitle", resourceCulture); }
        }
    }
}
