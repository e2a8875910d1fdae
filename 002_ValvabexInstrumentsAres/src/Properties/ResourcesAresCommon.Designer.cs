namespace Valvabex.Instruments.Ares.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ResourcesAresCommon {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ResourcesAresCommon() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valvabex.Instruments.Ares.Properties.ResourcesAresCommon", typeof(ResourcesAresCommon).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AfterExtractionSanitizationTime {
            get {
                return ResourceManager.GetString("AfterExtractionSanitizationTime", resourceCulture);
            }
        }
        
        public static string ApplicationVersionLabelText {
            get {
                return ResourceManager.GetString("ApplicationVersionLabelText", resourceCulture);
            }
        }
        
        public static string AresExportProxyException {
            get {
                return ResourceManager.GetString("AresExportProxyException", resourceCulture);
            }
        }
        
        public static string CartridgeID {
            get {
                return ResourceManager.GetString("CartridgeID", resourceCulture);
            }
        }
        
        public static string CartridgeIDLabelText {
            get {
                return ResourceManager.GetString("CartridgeIDLabelText", resourceCulture);
            }
        }
        
        public static string CatalogNumber {
            get {
                return ResourceManager.GetString("CatalogNumber", resourceCulture);
            }
        }
        
        public static string ChecklistConfirmText {
            get {
                return ResourceManager.GetString("ChecklistConfirmText", resourceCulture);
            }
        }
        
        public static string Concentration {
            get {
                return ResourceManager.GetString("Concentration", resourceCulture);
            }
        }
        
        public static string Confirmed {
            get {
                return ResourceManager.GetString("Confirmed", resourceCulture);
            }
        }
        
        public static string Custom1 {
            get {
                return ResourceManager.GetString("Custom1", resourceCulture);
            }
        }
        
        public static string Custom2 {
            get {
                return ResourceManager.GetString("Custom2", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateLabelText {
            get {
                return ResourceManager.GetString("DateLabelText", resourceCulture);
            }
        }
        
        public static string DefaultSanitizationTime {
            get {
                return ResourceManager.GetString("DefaultSanitizationTime", resourceCulture);
            }
        }
        
        public static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }
        
        public static string ElutionTubeID {
            get {
                return ResourceManager.GetString("ElutionTubeID", resourceCulture);
            }
        }
        
        public static string EndTimeLabelText {
            get {
                return ResourceManager.GetString("EndTimeLabelText", resourceCulture);
            }
        }
        
        public static string ExpirationMonth {
            get {
                return ResourceManager.GetString("ExpirationMonth", resourceCulture);
            }
        }
        
        public static string ExtractionPositionNumber {
            get {
                return ResourceManager.GetString("ExtractionPositionNumber", resourceCulture);
            }
        }
        
        public static string ExtractionProtocolModelSampleIdTitle {
            get {
                return ResourceManager.GetString("ExtractionProtocolModelSampleIdTitle", resourceCulture);
            }
        }
        
        public static string ExtractionReportHeaderText {
            get {
                return ResourceManager.GetString("ExtractionReportHeaderText", resourceCulture);
            }
        }
        
        public static string FirmwareVersion {
            get {
                return ResourceManager.GetString("FirmwareVersion", resourceCulture);
            }
        }
        
        public static string InstrumentName {
            get {
                return ResourceManager.GetString("InstrumentName", resourceCulture);
            }
        }
        
        public static string InstrumentSerialNo {
            get {
                return ResourceManager.GetString("InstrumentSerialNo", resourceCulture);
            }
        }
        
        public static string IsUsed {
            get {
                return ResourceManager.GetString("IsUsed", resourceCulture);
            }
        }
        
        public static string Kit {
            get {
                return ResourceManager.GetString("Kit", resourceCulture);
            }
        }
        
        public static string KitCatalogNumberLabelText {
            get {
                return ResourceManager.GetString("KitCatalogNumberLabelText", resourceCulture);
            }
        }
        
        public static string KitDescriptionLabelText {
            get {
                return ResourceManager.GetString("KitDescriptionLabelText", resourceCulture);
            }
        }
        
        public static string KitIDLabelText {
            get {
                return ResourceManager.GetString("KitIDLabelText", resourceCulture);
            }
        }
        
        public static string KitNameLabelText {
            get {
                return ResourceManager.GetString("KitNameLabelText", resourceCulture);
            }
        }
        
        public static string KitProtocolIDLabelText {
            get {
                return ResourceManager.GetString("KitProtocolIDLabelText", resourceCulture);
            }
        }
        
        public static string LotNumber {
            get {
                return ResourceManager.GetString("LotNumber", resourceCulture);
            }
        }
        
        public static string MatchSampleID {
            get {
                return ResourceManager.GetString("MatchSampleID", resourceCulture);
            }
        }
        
        public static string MethodCreationText {
            get {
                return ResourceManager.GetString("MethodCreationText", resourceCulture);
            }
        }
        
        public static string ModeLabelText {
            get {
                return ResourceManager.GetString("ModeLabelText", resourceCulture);
            }
        }
        
        public static string OperatorLabelText {
            get {
                return ResourceManager.GetString("OperatorLabelText", resourceCulture);
            }
        }
        
        public static string PackageNameLabelText {
            get {
                return ResourceManager.GetString("PackageNameLabelText", resourceCulture);
            }
        }
        
        public static string ParamTemplateFail {
            get {
                return ResourceManager.GetString("ParamTemplateFail", resourceCulture);
            }
        }
        
        public static string ParamTemplatePass {
            get {
                return ResourceManager.GetString("ParamTemplatePass", resourceCulture);
            }
        }
        
        public static string PlatformVersionLabelText {
            get {
                return ResourceManager.GetString("PlatformVersionLabelText", resourceCulture);
            }
        }
        
        public static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        public static string Protocol {
            get {
                return ResourceManager.GetString("Protocol", resourceCulture);
            }
        }
        
        public static string ProtocolCodeLabelText {
            get {
                return ResourceManager.GetString("ProtocolCodeLabelText", resourceCulture);
            }
        }
        
        public static string ProtocolDescriptionLabelText {
            get {
                return ResourceManager.GetString("ProtocolDescriptionLabelText", resourceCulture);
            }
        }
        
        public static string ProtocolIDLabelText {
            get {
                return ResourceManager.GetString("ProtocolIDLabelText", resourceCulture);
            }
        }
        
        public static string ProtocolNameLabelText {
            get {
                return ResourceManager.GetString("ProtocolNameLabelText", resourceCulture);
            }
        }
        
        public static string ProtocolVersionLabelText {
            get {
                return ResourceManager.GetString("ProtocolVersionLabelText", resourceCulture);
            }
        }
        
        public static string QuantusProtocol {
            get {
                return ResourceManager.GetString("QuantusProtocol", resourceCulture);
            }
        }
        
        public static string ReportDateText {
            get {
                return ResourceManager.GetString("ReportDateText", resourceCulture);
            }
        }
        
        public static string ReportSignatureText {
            get {
                return ResourceManager.GetString("ReportSignatureText", resourceCulture);
            }
        }
        
        public static string RunDateLabelText {
            get {
                return ResourceManager.GetString("RunDateLabelText", resourceCulture);
            }
        }
        
        public static string RunInfoAborted {
            get {
                return ResourceManager.GetString("RunInfoAborted", resourceCulture);
            }
        }
        
        public static string RunInfoAbortReason {
            get {
                return ResourceManager.GetString("RunInfoAbortReason", resourceCulture);
            }
        }
        
        public static string RunInfoCatalogNumber {
            get {
                return ResourceManager.GetString("RunInfoCatalogNumber", resourceCulture);
            }
        }
        
        public static string RunInfoCompleted {
            get {
                return ResourceManager.GetString("RunInfoCompleted", resourceCulture);
            }
        }
        
        public static string RunInfoDuration {
            get {
                return ResourceManager.GetString("RunInfoDuration", resourceCulture);
            }
        }
        
        public static string RunInfoOperator {
            get {
                return ResourceManager.GetString("RunInfoOperator", resourceCulture);
            }
        }
        
        public static string RunInfoRunStatus {
            get {
                return ResourceManager.GetString("RunInfoRunStatus", resourceCulture);
            }
        }
        
        public static string RunInfoStartedAt {
            get {
                return ResourceManager.GetString("RunInfoStartedAt", resourceCulture);
            }
        }
        
        public static string SampleID {
            get {
                return ResourceManager.GetString("SampleID", resourceCulture);
            }
        }
        
        public static string SanitizeAfterExtraction {
            get {
                return ResourceManager.GetString("SanitizeAfterExtraction", resourceCulture);
            }
        }
        
        public static string SanitizeAfterStartup {
            get {
                return ResourceManager.GetString("SanitizeAfterStartup", resourceCulture);
            }
        }
        
        public static string ServiceReportTitle {
            get {
                return ResourceManager.GetString("ServiceReportTitle", resourceCulture);
            }
        }
        
        public static string Signature {
            get {
                return ResourceManager.GetString("Signature", resourceCulture);
            }
        }
        
        public static string Software {
            get {
                return ResourceManager.GetString("Software", resourceCulture);
            }
        }
        
        public static string SoftwareVersion {
            get {
                return ResourceManager.GetString("SoftwareVersion", resourceCulture);
            }
        }
        
        public static string Standard {
            get {
                return ResourceManager.GetString("Standard", resourceCulture);
            }
        }
        
        public static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        public static string StartupSanitizationTime {
            get {
                return ResourceManager.GetString("StartupSanitizationTime", resourceCulture);
            }
        }
        
        public static string SystemInfoAppName {
            get {
                return ResourceManager.GetString("SystemInfoAppName", resourceCulture);
            }
        }
        
        public static string SystemInfoFirmwareVersion {
            get {
                return ResourceManager.GetString("SystemInfoFirmwareVersion", resourceCulture);
            }
        }
        
        public static string SystemInfoInstrumentName {
            get {
                return ResourceManager.GetString("SystemInfoInstrumentName", resourceCulture);
            }
        }
        
        public static string SystemInfoMaintenenceConfirm {
            get {
                return ResourceManager.GetString("SystemInfoMaintenenceConfirm", resourceCulture);
            }
        }
        
        public static string SystemInfoMaintenenceDue {
            get {
                return ResourceManager.GetString("SystemInfoMaintenenceDue", resourceCulture);
            }
        }
        
        public static string SystemInfoSerialNumber {
            get {
                return ResourceManager.GetString("SystemInfoSerialNumber", resourceCulture);
            }
        }
        
        public static string SystemInfoSoftwareVersion {
            get {
                return ResourceManager.GetString("SystemInfoSoftwareVersion", resourceCulture);
            }
        }
        
        public static string SystemReportTitle {
            get {
                return ResourceManager.GetString("SystemReportTitle", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string Volume {
            get {
                return ResourceManager.GetString("Volume", resourceCulture);
            }
        }
    }
}
