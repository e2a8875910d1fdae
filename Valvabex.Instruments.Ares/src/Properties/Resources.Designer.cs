namespace Valvabex.Instruments.Ares.Properties
{
	/// <summary>
	/// The application's strings (Resources.resx), read through AresResourceManager so that
	/// "-debug -prefix.. -suffix.." flank them.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new AresResourceManager("Valvabex.Instruments.Ares.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>Looks up a localized string similar to Abort failed message.</summary>
		internal static string AbortFailedMessage
		{
			get { return ResourceManager.GetString("AbortFailedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Aborting indicator message.</summary>
		internal static string AbortingIndicatorMessage
		{
			get { return ResourceManager.GetString("AbortingIndicatorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Aborting indicator title.</summary>
		internal static string AbortingIndicatorTitle
		{
			get { return ResourceManager.GetString("AbortingIndicatorTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Access denied: the user is not a member of a Valvabex group..</summary>
		internal static string AccessDeniedExceptionMessage
		{
			get { return ResourceManager.GetString("AccessDeniedExceptionMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Admin page title.</summary>
		internal static string AdminPageTitle
		{
			get { return ResourceManager.GetString("AdminPageTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to All kits values status message.</summary>
		internal static string AllKitsValuesStatusMessage
		{
			get { return ResourceManager.GetString("AllKitsValuesStatusMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Ares CSC 48.</summary>
		internal static string AppNameClinical
		{
			get { return ResourceManager.GetString("AppNameClinical", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Application error.</summary>
		internal static string ApplicationErrorTitle
		{
			get { return ResourceManager.GetString("ApplicationErrorTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Application exit.</summary>
		internal static string ApplicationExit
		{
			get { return ResourceManager.GetString("ApplicationExit", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The application was closed..</summary>
		internal static string ApplicationExitMessage
		{
			get { return ResourceManager.GetString("ApplicationExitMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The application is already running..</summary>
		internal static string ApplicationRunningMessage
		{
			get { return ResourceManager.GetString("ApplicationRunningMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Application start.</summary>
		internal static string ApplicationStart
		{
			get { return ResourceManager.GetString("ApplicationStart", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The application was started..</summary>
		internal static string ApplicationStartMessage
		{
			get { return ResourceManager.GetString("ApplicationStartMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Audit record dialog title.</summary>
		internal static string AuditRecordDialogTitle
		{
			get { return ResourceManager.GetString("AuditRecordDialogTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Audit record exported message.</summary>
		internal static string AuditRecordExportedMessage
		{
			get { return ResourceManager.GetString("AuditRecordExportedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Audit records page title.</summary>
		internal static string AuditRecordsPageTitle
		{
			get { return ResourceManager.GetString("AuditRecordsPageTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Auto export failure error message.</summary>
		internal static string AutoExportFailureErrorMessage
		{
			get { return ResourceManager.GetString("AutoExportFailureErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Back deck tray not detected.</summary>
		internal static string BackDeckTrayNotDetected
		{
			get { return ResourceManager.GetString("BackDeckTrayNotDetected", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Calibration running step message.</summary>
		internal static string CalibrationRunningStepMessage
		{
			get { return ResourceManager.GetString("CalibrationRunningStepMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cancel.</summary>
		internal static string CancelActionButtonText
		{
			get { return ResourceManager.GetString("CancelActionButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cancel.</summary>
		internal static string CancelButtonText
		{
			get { return ResourceManager.GetString("CancelButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cannot open a protocol text: {0}.</summary>
		internal static string CannotOpenAProtocolText
		{
			get { return ResourceManager.GetString("CannotOpenAProtocolText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cannot start extraction due to warnings: {0}.</summary>
		internal static string CannotStartExtractionDueToWarnings
		{
			get { return ResourceManager.GetString("CannotStartExtractionDueToWarnings", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cartridge foil not removed error message: {0}.</summary>
		internal static string CartridgeFoilNotRemovedErrorMessage
		{
			get { return ResourceManager.GetString("CartridgeFoilNotRemovedErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cartridge ID {0}.</summary>
		internal static string CartridgeIdLabelText
		{
			get { return ResourceManager.GetString("CartridgeIdLabelText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cleanup cartridges are present.</summary>
		internal static string CleanupCartridgesArePresent
		{
			get { return ResourceManager.GetString("CleanupCartridgesArePresent", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cleanup deck tray.</summary>
		internal static string CleanupDeckTray
		{
			get { return ResourceManager.GetString("CleanupDeckTray", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Cleanup plungers are not present.</summary>
		internal static string CleanupPlungersAreNotPresent
		{
			get { return ResourceManager.GetString("CleanupPlungersAreNotPresent", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Close.</summary>
		internal static string CloseActionCommandText
		{
			get { return ResourceManager.GetString("CloseActionCommandText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Concentration warning text.</summary>
		internal static string ConcentrationWarningText
		{
			get { return ResourceManager.GetString("ConcentrationWarningText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Continue.</summary>
		internal static string ContinueButtonText
		{
			get { return ResourceManager.GetString("ContinueButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Control start temperature caption.</summary>
		internal static string ControlStartTemperatureCaption
		{
			get { return ResourceManager.GetString("ControlStartTemperatureCaption", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Covered tube cap error message: {0}.</summary>
		internal static string CoveredTubeCapErrorMessage
		{
			get { return ResourceManager.GetString("CoveredTubeCapErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Delete.</summary>
		internal static string DeleteActionButtonText
		{
			get { return ResourceManager.GetString("DeleteActionButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Delete the method {0}?.</summary>
		internal static string DeleteProtocolMessage
		{
			get { return ResourceManager.GetString("DeleteProtocolMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Deleted kit.</summary>
		internal static string DeletedKit
		{
			get { return ResourceManager.GetString("DeletedKit", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Deleted kit protocol.</summary>
		internal static string DeletedKitProtocol
		{
			get { return ResourceManager.GetString("DeletedKitProtocol", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Deleted protocol.</summary>
		internal static string DeletedProtocol
		{
			get { return ResourceManager.GetString("DeletedProtocol", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Door open message.</summary>
		internal static string DoorOpenMessage
		{
			get { return ResourceManager.GetString("DoorOpenMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Door.</summary>
		internal static string DoorText
		{
			get { return ResourceManager.GetString("DoorText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Duplicate sample message.</summary>
		internal static string DuplicateSampleMessage
		{
			get { return ResourceManager.GetString("DuplicateSampleMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Duplicate sample title.</summary>
		internal static string DuplicateSampleTitle
		{
			get { return ResourceManager.GetString("DuplicateSampleTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Elution tube ID {0}.</summary>
		internal static string ElutionIdLabelText
		{
			get { return ResourceManager.GetString("ElutionIdLabelText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Email notification extraction body aborted.</summary>
		internal static string EmailNotificationExtractionBodyAborted
		{
			get { return ResourceManager.GetString("EmailNotificationExtractionBodyAborted", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Email notification extraction body completed.</summary>
		internal static string EmailNotificationExtractionBodyCompleted
		{
			get { return ResourceManager.GetString("EmailNotificationExtractionBodyCompleted", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to {0}: {1} aborted.</summary>
		internal static string EmailNotificationExtractionSubjectAborted
		{
			get { return ResourceManager.GetString("EmailNotificationExtractionSubjectAborted", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to {0}: {1} completed.</summary>
		internal static string EmailNotificationExtractionSubjectCompleted
		{
			get { return ResourceManager.GetString("EmailNotificationExtractionSubjectCompleted", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Empty barcode error message: {0} {1}.</summary>
		internal static string EmptyBarcodeErrorMessage
		{
			get { return ResourceManager.GetString("EmptyBarcodeErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Empty field error message: {0}.</summary>
		internal static string EmptyFieldErrorMessage
		{
			get { return ResourceManager.GetString("EmptyFieldErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Enable editing command failed error message.</summary>
		internal static string EnableEditingCommandFailedErrorMessage
		{
			get { return ResourceManager.GetString("EnableEditingCommandFailedErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Equal custom fields error message: {0} {1}.</summary>
		internal static string EqualCustomFieldsErrorMessage
		{
			get { return ResourceManager.GetString("EqualCustomFieldsErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Equal field error message: {0} {1}.</summary>
		internal static string EqualFieldErrorMessage
		{
			get { return ResourceManager.GetString("EqualFieldErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Error.</summary>
		internal static string ErrorMessageTitle
		{
			get { return ResourceManager.GetString("ErrorMessageTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Error.</summary>
		internal static string ErrorTitle
		{
			get { return ResourceManager.GetString("ErrorTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Do you want to exit the application?.</summary>
		internal static string ExitMessage
		{
			get { return ResourceManager.GetString("ExitMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Exiting the application..</summary>
		internal static string ExitingApplicationMessage
		{
			get { return ResourceManager.GetString("ExitingApplicationMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Expiration date message: {0}.</summary>
		internal static string ExpirationDateMessage
		{
			get { return ResourceManager.GetString("ExpirationDateMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to {0}: the expiration date is not specified.</summary>
		internal static string ExpirationDateNotSpecified
		{
			get { return ResourceManager.GetString("ExpirationDateNotSpecified", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to {0}: the kit has expired.</summary>
		internal static string ExpiredKit
		{
			get { return ResourceManager.GetString("ExpiredKit", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Export folder not found: {0} {1}.</summary>
		internal static string ExportFolderNotFound
		{
			get { return ResourceManager.GetString("ExportFolderNotFound", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Exporting audit records error message.</summary>
		internal static string ExportingAuditRecordsErrorMessage
		{
			get { return ResourceManager.GetString("ExportingAuditRecordsErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Exporting to portal.</summary>
		internal static string ExportingToPortal
		{
			get { return ResourceManager.GetString("ExportingToPortal", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction cannot start message.</summary>
		internal static string ExtractionCannotStartMessage
		{
			get { return ResourceManager.GetString("ExtractionCannotStartMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction checklist title.</summary>
		internal static string ExtractionChecklistTitle
		{
			get { return ResourceManager.GetString("ExtractionChecklistTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction failed message.</summary>
		internal static string ExtractionFailedMessage
		{
			get { return ResourceManager.GetString("ExtractionFailedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction finalizing failed message.</summary>
		internal static string ExtractionFinalizingFailedMessage
		{
			get { return ResourceManager.GetString("ExtractionFinalizingFailedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction protocol aborted message: {0} {1}.</summary>
		internal static string ExtractionProtocolAbortedMessage
		{
			get { return ResourceManager.GetString("ExtractionProtocolAbortedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction.</summary>
		internal static string ExtractionProtocolTypeName
		{
			get { return ResourceManager.GetString("ExtractionProtocolTypeName", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to About {0} hours remaining.</summary>
		internal static string ExtractionStatusHoursText
		{
			get { return ResourceManager.GetString("ExtractionStatusHoursText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to About {0} minutes remaining.</summary>
		internal static string ExtractionStatusMinutesText
		{
			get { return ResourceManager.GetString("ExtractionStatusMinutesText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to About {0} seconds remaining.</summary>
		internal static string ExtractionStatusSecondsText
		{
			get { return ResourceManager.GetString("ExtractionStatusSecondsText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Extraction title text.</summary>
		internal static string ExtractionTitleText
		{
			get { return ResourceManager.GetString("ExtractionTitleText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Failed to import method.</summary>
		internal static string FailedToImportMethod
		{
			get { return ResourceManager.GetString("FailedToImportMethod", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Failed to resume message.</summary>
		internal static string FailedToResumeMessage
		{
			get { return ResourceManager.GetString("FailedToResumeMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Failed to retrieve data from portal error.</summary>
		internal static string FailedToRetrieveDataFromPortalError
		{
			get { return ResourceManager.GetString("FailedToRetrieveDataFromPortalError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Failed to store settings.</summary>
		internal static string FailedToStoreSettings
		{
			get { return ResourceManager.GetString("FailedToStoreSettings", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Finalizing extraction message.</summary>
		internal static string FinalizingExtractionMessage
		{
			get { return ResourceManager.GetString("FinalizingExtractionMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Custom 1.</summary>
		internal static string FirstCustomScannedFieldName
		{
			get { return ResourceManager.GetString("FirstCustomScannedFieldName", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Front deck tray not detected.</summary>
		internal static string FrontDeckTrayNotDetected
		{
			get { return ResourceManager.GetString("FrontDeckTrayNotDetected", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about fpga id label.</summary>
		internal static string HelpAboutFPGAIdLabel
		{
			get { return ResourceManager.GetString("HelpAboutFPGAIdLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about fpga revision label.</summary>
		internal static string HelpAboutFPGARevisionLabel
		{
			get { return ResourceManager.GetString("HelpAboutFPGARevisionLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about firmware id label.</summary>
		internal static string HelpAboutFirmwareIdLabel
		{
			get { return ResourceManager.GetString("HelpAboutFirmwareIdLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about firmware revision label.</summary>
		internal static string HelpAboutFirmwareRevisionLabel
		{
			get { return ResourceManager.GetString("HelpAboutFirmwareRevisionLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about instrument name label.</summary>
		internal static string HelpAboutInstrumentNameLabel
		{
			get { return ResourceManager.GetString("HelpAboutInstrumentNameLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about magnet calibration value label.</summary>
		internal static string HelpAboutMagnetCalibrationValueLabel
		{
			get { return ResourceManager.GetString("HelpAboutMagnetCalibrationValueLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about plunger calibration value label.</summary>
		internal static string HelpAboutPlungerCalibrationValueLabel
		{
			get { return ResourceManager.GetString("HelpAboutPlungerCalibrationValueLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about serial number label.</summary>
		internal static string HelpAboutSerialNumberLabel
		{
			get { return ResourceManager.GetString("HelpAboutSerialNumberLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about software version label.</summary>
		internal static string HelpAboutSoftwareVersionLabel
		{
			get { return ResourceManager.GetString("HelpAboutSoftwareVersionLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to About {0}.</summary>
		internal static string HelpAboutTitle
		{
			get { return ResourceManager.GetString("HelpAboutTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Help about tray calibration value label.</summary>
		internal static string HelpAboutTrayCalibrationValueLabel
		{
			get { return ResourceManager.GetString("HelpAboutTrayCalibrationValueLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to &lt;Help&gt;&lt;HelpItem Title=&quot;Methods&quot; Path=&quot;HelpMethods&quot; ContextType=&quot;SelectProtocolVi.</summary>
		internal static string HelpData
		{
			get { return ResourceManager.GetString("HelpData", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to {\rtf1\ansi Choose a method and press Run.}.</summary>
		internal static string HelpMethods
		{
			get { return ResourceManager.GetString("HelpMethods", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to {\rtf1\ansi Scan or type the sample, cartridge and elution tube IDs.}.</summary>
		internal static string HelpSampleEntry
		{
			get { return ResourceManager.GetString("HelpSampleEntry", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Import invalid package message.</summary>
		internal static string ImportInvalidPackageMessage
		{
			get { return ResourceManager.GetString("ImportInvalidPackageMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Import method file open dialog title.</summary>
		internal static string ImportMethodFileOpenDialogTitle
		{
			get { return ResourceManager.GetString("ImportMethodFileOpenDialogTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Import system protocol error.</summary>
		internal static string ImportSystemProtocolError
		{
			get { return ResourceManager.GetString("ImportSystemProtocolError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Imported kit.</summary>
		internal static string ImportedKit
		{
			get { return ResourceManager.GetString("ImportedKit", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Imported protocol.</summary>
		internal static string ImportedProtocol
		{
			get { return ResourceManager.GetString("ImportedProtocol", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Incorrect barcode error message: {0} {1} {2}.</summary>
		internal static string IncorrectBarcodeErrorMessage
		{
			get { return ResourceManager.GetString("IncorrectBarcodeErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Incorrect csc barcode error message: {0}.</summary>
		internal static string IncorrectCSCBarcodeErrorMessage
		{
			get { return ResourceManager.GetString("IncorrectCSCBarcodeErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Initialization permissions message.</summary>
		internal static string InitializationPermissionsMessage
		{
			get { return ResourceManager.GetString("InitializationPermissionsMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Initializing valvabex accounts.</summary>
		internal static string InitializingValvabexAccounts
		{
			get { return ResourceManager.GetString("InitializingValvabexAccounts", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The instrument was not found..</summary>
		internal static string InstrumentNotFound
		{
			get { return ResourceManager.GetString("InstrumentNotFound", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Invalid catalog number messge.</summary>
		internal static string InvalidCatalogNumberMessge
		{
			get { return ResourceManager.GetString("InvalidCatalogNumberMessge", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Invalid catalog number title.</summary>
		internal static string InvalidCatalogNumberTitle
		{
			get { return ResourceManager.GetString("InvalidCatalogNumberTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Invalid value tilte.</summary>
		internal static string InvalidValueTilte
		{
			get { return ResourceManager.GetString("InvalidValueTilte", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Kit type mismatch error text.</summary>
		internal static string KitTypeMismatchErrorText
		{
			get { return ResourceManager.GetString("KitTypeMismatchErrorText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Loading aborted message.</summary>
		internal static string LoadingAbortedMessage
		{
			get { return ResourceManager.GetString("LoadingAbortedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Loading message.</summary>
		internal static string LoadingMessage
		{
			get { return ResourceManager.GetString("LoadingMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Loading preprocessing info error.</summary>
		internal static string LoadingPreprocessingInfoError
		{
			get { return ResourceManager.GetString("LoadingPreprocessingInfoError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Loading product message.</summary>
		internal static string LoadingProductMessage
		{
			get { return ResourceManager.GetString("LoadingProductMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Loading settings message.</summary>
		internal static string LoadingSettingsMessage
		{
			get { return ResourceManager.GetString("LoadingSettingsMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Login failed.</summary>
		internal static string LoginFailed
		{
			get { return ResourceManager.GetString("LoginFailed", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Login failed message.</summary>
		internal static string LoginFailedMessage
		{
			get { return ResourceManager.GetString("LoginFailedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Notes.</summary>
		internal static string LoginUINotesLabel
		{
			get { return ResourceManager.GetString("LoginUINotesLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Password.</summary>
		internal static string LoginUIPasswordLabel
		{
			get { return ResourceManager.GetString("LoginUIPasswordLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to User name.</summary>
		internal static string LoginUIUserNameLabel
		{
			get { return ResourceManager.GetString("LoginUIUserNameLabel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Lot number label text.</summary>
		internal static string LotNumberLabelText
		{
			get { return ResourceManager.GetString("LotNumberLabelText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Machine vision detection error message.</summary>
		internal static string MachineVisionDetectionErrorMessage
		{
			get { return ResourceManager.GetString("MachineVisionDetectionErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Machine vision inspection.</summary>
		internal static string MachineVisionInspection
		{
			get { return ResourceManager.GetString("MachineVisionInspection", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Method import error message: {0} {1}.</summary>
		internal static string MethodImportErrorMessage
		{
			get { return ResourceManager.GetString("MethodImportErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Method imported message.</summary>
		internal static string MethodImportedMessage
		{
			get { return ResourceManager.GetString("MethodImportedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Methods imported message.</summary>
		internal static string MethodsImportedMessage
		{
			get { return ResourceManager.GetString("MethodsImportedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Methods ({0}).</summary>
		internal static string MethodsPageTitle
		{
			get { return ResourceManager.GetString("MethodsPageTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to No.</summary>
		internal static string NoButtonText
		{
			get { return ResourceManager.GetString("NoButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to No protocols message.</summary>
		internal static string NoProtocolsMessage
		{
			get { return ResourceManager.GetString("NoProtocolsMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to OK.</summary>
		internal static string OKActionCommandText
		{
			get { return ResourceManager.GetString("OKActionCommandText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Ares CSC 48 Software User Manual.pdf.</summary>
		internal static string OfflineHelp
		{
			get { return ResourceManager.GetString("OfflineHelp", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to OK.</summary>
		internal static string OkButtonText
		{
			get { return ResourceManager.GetString("OkButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Open door.</summary>
		internal static string OpenDoor
		{
			get { return ResourceManager.GetString("OpenDoor", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Options.</summary>
		internal static string OptionsTitle
		{
			get { return ResourceManager.GetString("OptionsTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Overwrite cancel buton text.</summary>
		internal static string OverwriteCancelButonText
		{
			get { return ResourceManager.GetString("OverwriteCancelButonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Overwrite yes buton text.</summary>
		internal static string OverwriteYesButonText
		{
			get { return ResourceManager.GetString("OverwriteYesButonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Package import title.</summary>
		internal static string PackageImportTitle
		{
			get { return ResourceManager.GetString("PackageImportTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Platform revision.</summary>
		internal static string PlatformRevision
		{
			get { return ResourceManager.GetString("PlatformRevision", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Platform version.</summary>
		internal static string PlatformVersion
		{
			get { return ResourceManager.GetString("PlatformVersion", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Portal connecting data context.</summary>
		internal static string PortalConnectingDataContext
		{
			get { return ResourceManager.GetString("PortalConnectingDataContext", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Portal data changed notice: {0} {1}.</summary>
		internal static string PortalDataChangedNotice
		{
			get { return ResourceManager.GetString("PortalDataChangedNotice", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Portal.</summary>
		internal static string PortalName
		{
			get { return ResourceManager.GetString("PortalName", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Portal not connected turn off.</summary>
		internal static string PortalNotConnectedTurnOff
		{
			get { return ResourceManager.GetString("PortalNotConnectedTurnOff", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Portal sample position already exist error: {0} {1}.</summary>
		internal static string PortalSamplePositionAlreadyExistError
		{
			get { return ResourceManager.GetString("PortalSamplePositionAlreadyExistError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Power warning o kbutton text.</summary>
		internal static string PowerWarningOKbuttonText
		{
			get { return ResourceManager.GetString("PowerWarningOKbuttonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Power warning text.</summary>
		internal static string PowerWarningText
		{
			get { return ResourceManager.GetString("PowerWarningText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Preparing for extraction: {0}.</summary>
		internal static string PreparingForExtraction
		{
			get { return ResourceManager.GetString("PreparingForExtraction", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Preprocesing info dialog title.</summary>
		internal static string PreprocesingInfoDialogTitle
		{
			get { return ResourceManager.GetString("PreprocesingInfoDialogTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Preprocessing info kit expired.</summary>
		internal static string PreprocessingInfoKitExpired
		{
			get { return ResourceManager.GetString("PreprocessingInfoKitExpired", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Preprocessing info mixed kit errors.</summary>
		internal static string PreprocessingInfoMixedKitErrors
		{
			get { return ResourceManager.GetString("PreprocessingInfoMixedKitErrors", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Preprocessing info no kit info.</summary>
		internal static string PreprocessingInfoNoKitInfo
		{
			get { return ResourceManager.GetString("PreprocessingInfoNoKitInfo", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Press on number to edit.</summary>
		internal static string PressOnNumberToEdit
		{
			get { return ResourceManager.GetString("PressOnNumberToEdit", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Press on number to edit concentration.</summary>
		internal static string PressOnNumberToEditConcentration
		{
			get { return ResourceManager.GetString("PressOnNumberToEditConcentration", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Previous run interrupted.</summary>
		internal static string PreviousRunInterrupted
		{
			get { return ResourceManager.GetString("PreviousRunInterrupted", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Production test no passed.</summary>
		internal static string ProductionTestNoPassed
		{
			get { return ResourceManager.GetString("ProductionTestNoPassed", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Protocol imported message.</summary>
		internal static string ProtocolImportedMessage
		{
			get { return ResourceManager.GetString("ProtocolImportedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Running {0}.</summary>
		internal static string ProtocolRunningTitle
		{
			get { return ResourceManager.GetString("ProtocolRunningTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Protocols imported message.</summary>
		internal static string ProtocolsImportedMessage
		{
			get { return ResourceManager.GetString("ProtocolsImportedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Quantus another software message.</summary>
		internal static string QuantusAnotherSoftwareMessage
		{
			get { return ResourceManager.GetString("QuantusAnotherSoftwareMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Quantus measurement title: {0}.</summary>
		internal static string QuantusMeasurementTitle
		{
			get { return ResourceManager.GetString("QuantusMeasurementTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Report exported to portal message.</summary>
		internal static string ReportExportedToPortalMessage
		{
			get { return ResourceManager.GetString("ReportExportedToPortalMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Report failed to portal message.</summary>
		internal static string ReportFailedToPortalMessage
		{
			get { return ResourceManager.GetString("ReportFailedToPortalMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Retrieve protocol error message.</summary>
		internal static string RetrieveProtocolErrorMessage
		{
			get { return ResourceManager.GetString("RetrieveProtocolErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Run aborted status message: {0}.</summary>
		internal static string RunAbortedStatusMessage
		{
			get { return ResourceManager.GetString("RunAbortedStatusMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Run.</summary>
		internal static string RunActionCommandText
		{
			get { return ResourceManager.GetString("RunActionCommandText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Run completed status message.</summary>
		internal static string RunCompletedStatusMessage
		{
			get { return ResourceManager.GetString("RunCompletedStatusMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry aborted title text.</summary>
		internal static string SampleEntryAbortedTitleText
		{
			get { return ResourceManager.GetString("SampleEntryAbortedTitleText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry exit message.</summary>
		internal static string SampleEntryExitMessage
		{
			get { return ResourceManager.GetString("SampleEntryExitMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry exit message back.</summary>
		internal static string SampleEntryExitMessageBack
		{
			get { return ResourceManager.GetString("SampleEntryExitMessageBack", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry login message.</summary>
		internal static string SampleEntryLoginMessage
		{
			get { return ResourceManager.GetString("SampleEntryLoginMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry login role message.</summary>
		internal static string SampleEntryLoginRoleMessage
		{
			get { return ResourceManager.GetString("SampleEntryLoginRoleMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry not saved concentration.</summary>
		internal static string SampleEntryNotSavedConcentration
		{
			get { return ResourceManager.GetString("SampleEntryNotSavedConcentration", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry qantitation partially finished message.</summary>
		internal static string SampleEntryQantitationPartiallyFinishedMessage
		{
			get { return ResourceManager.GetString("SampleEntryQantitationPartiallyFinishedMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry quantitation parameters title.</summary>
		internal static string SampleEntryQuantitationParametersTitle
		{
			get { return ResourceManager.GetString("SampleEntryQuantitationParametersTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry quantus protocol error.</summary>
		internal static string SampleEntryQuantusProtocolError
		{
			get { return ResourceManager.GetString("SampleEntryQuantusProtocolError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry sample editing will be enabled message.</summary>
		internal static string SampleEntrySampleEditingWillBeEnabledMessage
		{
			get { return ResourceManager.GetString("SampleEntrySampleEditingWillBeEnabledMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample {0}.</summary>
		internal static string SampleEntrySampleIdFormat
		{
			get { return ResourceManager.GetString("SampleEntrySampleIdFormat", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry settings title.</summary>
		internal static string SampleEntrySettingsTitle
		{
			get { return ResourceManager.GetString("SampleEntrySettingsTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry settings updated.</summary>
		internal static string SampleEntrySettingsUpdated
		{
			get { return ResourceManager.GetString("SampleEntrySettingsUpdated", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry: {0}.</summary>
		internal static string SampleEntryTitle
		{
			get { return ResourceManager.GetString("SampleEntryTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample entry view model activate page command error.</summary>
		internal static string SampleEntryViewModelActivatePageCommandError
		{
			get { return ResourceManager.GetString("SampleEntryViewModelActivatePageCommandError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sample id label text.</summary>
		internal static string SampleIdLabelText
		{
			get { return ResourceManager.GetString("SampleIdLabelText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sanitization not completed after startup.</summary>
		internal static string SanitizationNotCompletedAfterStartup
		{
			get { return ResourceManager.GetString("SanitizationNotCompletedAfterStartup", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sanitization settings.</summary>
		internal static string SanitizationSettings
		{
			get { return ResourceManager.GetString("SanitizationSettings", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sanitization updated.</summary>
		internal static string SanitizationUpdated
		{
			get { return ResourceManager.GetString("SanitizationUpdated", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sanitize settings title.</summary>
		internal static string SanitizeSettingsTitle
		{
			get { return ResourceManager.GetString("SanitizeSettingsTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Sanitize settings unacceptable value message: {0}.</summary>
		internal static string SanitizeSettingsUnacceptableValueMessage
		{
			get { return ResourceManager.GetString("SanitizeSettingsUnacceptableValueMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Save.</summary>
		internal static string SaveButtonText
		{
			get { return ResourceManager.GetString("SaveButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Scan barcode dialog title.</summary>
		internal static string ScanBarcodeDialogTitle
		{
			get { return ResourceManager.GetString("ScanBarcodeDialogTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Scan tray dialog cancel.</summary>
		internal static string ScanTrayDialogCancel
		{
			get { return ResourceManager.GetString("ScanTrayDialogCancel", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Scan tray dialog ok.</summary>
		internal static string ScanTrayDialogOK
		{
			get { return ResourceManager.GetString("ScanTrayDialogOK", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Scan tray dialog title.</summary>
		internal static string ScanTrayDialogTitle
		{
			get { return ResourceManager.GetString("ScanTrayDialogTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Custom 2.</summary>
		internal static string SecondCustomScannedFieldName
		{
			get { return ResourceManager.GetString("SecondCustomScannedFieldName", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Select protocol cannot start message.</summary>
		internal static string SelectProtocolCannotStartMessage
		{
			get { return ResourceManager.GetString("SelectProtocolCannotStartMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Self test has not passed.</summary>
		internal static string SelfTestHasNotPassed
		{
			get { return ResourceManager.GetString("SelfTestHasNotPassed", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service abort warning.</summary>
		internal static string ServiceAbortWarning
		{
			get { return ResourceManager.GetString("ServiceAbortWarning", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service import duplicates message: {0} {1} {2} {3}.</summary>
		internal static string ServiceImportDuplicatesMessage
		{
			get { return ResourceManager.GetString("ServiceImportDuplicatesMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service import renames message: {0} {1} {2}.</summary>
		internal static string ServiceImportRenamesMessage
		{
			get { return ResourceManager.GetString("ServiceImportRenamesMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service protocol overwrite message: {0} {1} {2} {3}.</summary>
		internal static string ServiceProtocolOverwriteMessage
		{
			get { return ResourceManager.GetString("ServiceProtocolOverwriteMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service.</summary>
		internal static string ServiceProtocolTypeName
		{
			get { return ResourceManager.GetString("ServiceProtocolTypeName", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service ready message.</summary>
		internal static string ServiceReadyMessage
		{
			get { return ResourceManager.GetString("ServiceReadyMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service running test title.</summary>
		internal static string ServiceRunningTestTitle
		{
			get { return ResourceManager.GetString("ServiceRunningTestTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Service screent title.</summary>
		internal static string ServiceScreentTitle
		{
			get { return ResourceManager.GetString("ServiceScreentTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Settings export folder title.</summary>
		internal static string SettingsExportFolderTitle
		{
			get { return ResourceManager.GetString("SettingsExportFolderTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Settings methods title.</summary>
		internal static string SettingsMethodsTitle
		{
			get { return ResourceManager.GetString("SettingsMethodsTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Software revision.</summary>
		internal static string SoftwareRevision
		{
			get { return ResourceManager.GetString("SoftwareRevision", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The storage is not initialized..</summary>
		internal static string StorageNotInitialized
		{
			get { return ResourceManager.GetString("StorageNotInitialized", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Tube detected at position error message: {0}.</summary>
		internal static string TubeDetectedAtPositionErrorMessage
		{
			get { return ResourceManager.GetString("TubeDetectedAtPositionErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Tube not detected at position error message: {0}.</summary>
		internal static string TubeNotDetectedAtPositionErrorMessage
		{
			get { return ResourceManager.GetString("TubeNotDetectedAtPositionErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to An unknown error occurred: {0}.</summary>
		internal static string UnknownErrorMessage
		{
			get { return ResourceManager.GetString("UnknownErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Update kit.</summary>
		internal static string UpdateKit
		{
			get { return ResourceManager.GetString("UpdateKit", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Validate cartridge position deck not present error message: {0} {1}.</summary>
		internal static string ValidateCartridgePositionDeckNotPresentErrorMessage
		{
			get { return ResourceManager.GetString("ValidateCartridgePositionDeckNotPresentErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Validate cartridge position deck present error message: {0} {1}.</summary>
		internal static string ValidateCartridgePositionDeckPresentErrorMessage
		{
			get { return ResourceManager.GetString("ValidateCartridgePositionDeckPresentErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Validate plungers error message: {0}.</summary>
		internal static string ValidatePlungersErrorMessage
		{
			get { return ResourceManager.GetString("ValidatePlungersErrorMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision accept button text.</summary>
		internal static string VisionAcceptButtonText
		{
			get { return ResourceManager.GetString("VisionAcceptButtonText", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision continue on error question.</summary>
		internal static string VisionContinueOnErrorQuestion
		{
			get { return ResourceManager.GetString("VisionContinueOnErrorQuestion", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision fix errors message.</summary>
		internal static string VisionFixErrorsMessage
		{
			get { return ResourceManager.GetString("VisionFixErrorsMessage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision login dialog title.</summary>
		internal static string VisionLoginDialogTitle
		{
			get { return ResourceManager.GetString("VisionLoginDialogTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision system detected cartridges format: {0}.</summary>
		internal static string VisionSystemDetectedCartridgesFormat
		{
			get { return ResourceManager.GetString("VisionSystemDetectedCartridgesFormat", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision system mismatch error format: {0}.</summary>
		internal static string VisionSystemMismatchErrorFormat
		{
			get { return ResourceManager.GetString("VisionSystemMismatchErrorFormat", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision system select all question.</summary>
		internal static string VisionSystemSelectAllQuestion
		{
			get { return ResourceManager.GetString("VisionSystemSelectAllQuestion", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Vision system unexpected object at elution position error.</summary>
		internal static string VisionSystemUnexpectedObjectAtElutionPositionError
		{
			get { return ResourceManager.GetString("VisionSystemUnexpectedObjectAtElutionPositionError", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Warning.</summary>
		internal static string Warning
		{
			get { return ResourceManager.GetString("Warning", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Yes.</summary>
		internal static string YesButtonText
		{
			get { return ResourceManager.GetString("YesButtonText", resourceCulture); }
		}
	}
}
