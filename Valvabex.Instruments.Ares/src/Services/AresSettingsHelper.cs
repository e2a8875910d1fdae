using System;
using System.IO;
using Valvabex.Generics;
using Valvabex.Generics.ApplicationSettings;
using Valvabex.Generics.Exports;
using Valvabex.Instruments.Ares.Properties;

namespace Valvabex.Instruments.Ares.Services
{
	public class AresSettingsHelper : SettingsHelper
	{
		private bool _isResearchModeEnabled;
		public AresSettingsHelper(bool isResearchModeEnabled)
		{
			_isResearchModeEnabled = isResearchModeEnabled;
		}

		public AresExportSettings ExportSettings
		{
			// The base holds the object; the "as" cast yields null if it holds a different type.
			get { return base.ExportSettings as AresExportSettings; }
			private set { base.ExportSettings = value; }
		}
		public SampleEntrySettings SampleEntrySettings { get; private set; }
		public SanitizeSettings SanitizeSettings { get; private set; }
		public SetupSettings SetupSettings { get; private set; }
		public NotificationSettings NotificationSettings { get; private set; }
		public EmailSettings EmailSettings { get; private set; }
		public InterconnectSoftwareSettings InterconnectSoftwareSettings { get; private set; }
		/// <summary>
		/// Unlike the other settings, this one can also be replaced from outside.
		/// </summary>
		public VisionSystemSettings VisionSystemSettings { get; set; }

		public string AresDefaultExportFolder { get; private set; }

		#region Methods
		/// <summary>
		/// Loads each settings object from storage, or builds defaults when none is found. The mode
		/// flag from the constructor decides the defaults and, for the healthcare mode, forces some
		/// values on every start.
		/// </summary>
		public override void Initialize(IStorageHelper storage_helper, string identifier = null)
		{
			_log.Info("Initializing software settings...");
			storageHelper = storage_helper;
			Validations.NotNull(storageHelper, "storageHelper");

			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
			ExportSettings = RetrieveSettings<AresExportSettings>();
			// Null means the record was not stored or failed to load. The defaults are PDF export
			// for the healthcare mode and Excel export for research mode.
			if(ExportSettings == null)
			{
				ExportSettings = new AresExportSettings()
				{
					AllowAutoExport = false,
					ExportToPDFFile = !_isResearchModeEnabled,
					ExportToExcelFile = _isResearchModeEnabled
				};
				ExportSettings.ID = GuidFactory.FromString(typeof(AresExportSettings), identifier ?? GetSeed());
				ExportSettings.AutoExportPath = DefaultExportFolder;
				ExportSettings.AresDefaultExportFolder = DefaultExportFolder;
				ExportSettings.ExportPath = DefaultExportFolder;
				ExportSettings.LastBrowsedExportPath = DefaultExportFolder;
				ExportSettings.LogsExportPath = Path.Combine(DefaultExportFolder, "Logs");
			}

			// Each folder gets its own try so that one failure does not stop the rest. Failures
			// are only logged. CreateDirectory does nothing when the folder already exists.
			try
			{
				Directory.CreateDirectory(ExportSettings.AutoExportPath);
			}
			catch(Exception e)
			{
				_log.Warn(String.Format("Create {0} Directory failed", ExportSettings.AutoExportPath), e);
			}
			try
			{
				Directory.CreateDirectory(ExportSettings.ExportPath);
			}
			catch(Exception e)
			{
				_log.Warn(String.Format("Create {0} Directory failed", ExportSettings.ExportPath), e);
			}

			try
			{
				Directory.CreateDirectory(ExportSettings.LastBrowsedExportPath);
			}
			catch(Exception e)
			{
				_log.Warn(String.Format("Create {0} Directory failed", ExportSettings.LastBrowsedExportPath), e);
			}

			try
			{
				Directory.CreateDirectory(ExportSettings.LogsExportPath);
			}
			catch(Exception e)
			{
				_log.Warn(String.Format("Create {0} Directory failed", ExportSettings.LogsExportPath), e);
			}

			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
			SampleEntrySettings = RetrieveSettings<SampleEntrySettings>()
								 ?? new SampleEntrySettings
									 {
										 ID = GuidFactory.FromString(typeof(SampleEntrySettings), GetSeed()),
										 SampleID = _isResearchModeEnabled ? false : true,
										 LotNumber = _isResearchModeEnabled ? false : true,
										 FirstCustomScannedFieldName = Resources.FirstCustomScannedFieldName,
										 SecondCustomScannedFieldName = Resources.SecondCustomScannedFieldName,
									 };
			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
			SanitizeSettings = RetrieveSettings<SanitizeSettings>()
							  ?? new SanitizeSettings
								  {
									  ID = GuidFactory.FromString(typeof(SanitizeSettings), GetSeed()),
									  SanitizationTimeInMinutes = 1,
									  SanitizationTreatmentTimeInMinutes = 1,
									  StartupSanitizationTimeInMinutes = 1,
									  SanitizeAfterExtraction = false,
									  SanitizeDuringSelfTest = false
								  };
			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
			NotificationSettings = RetrieveSettings<NotificationSettings>()
								  ?? new NotificationSettings
									  {
										  ID = GuidFactory.FromString(typeof(NotificationSettings), GetSeed()),
										  UserEmail = String.Empty,
										  AllowAbortedExtractionEmailNotification = true,
										  AllowAbortedExtractionSoundNotification = true,
										  AllowCompleteExtractionEmailNotification = true,
										  AllowCompleteExtractionSoundNotification = true
									  };
			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
			SetupSettings = RetrieveSettings<SetupSettings>()
						   ?? new SetupSettings
							   {
								   ID = GuidFactory.FromString(typeof(SetupSettings), GetSeed()),
								   AllowExpiredKits = false,
								   AllowResultDeletion = false,
								   SaveAbortedRuns = _isResearchModeEnabled ? false : true,
							   };
			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
			EmailSettings = RetrieveSettings<EmailSettings>()
						   ?? new EmailSettings
							   {
								   ID = GuidFactory.FromString(typeof(EmailSettings), GetSeed()),
								   MailSenderUserName = String.Empty,
								   Password = String.Empty,
								   Port = 587,
								   IsSSLEncrypted = true,
								   MailSender = String.Empty,
								   SMTPServer = String.Empty
							   };
			// Seed value must be different between RUO & Human Healthcare versions so we do not reuse the other version settings.
            VisionSystemSettings = RetrieveSettings<VisionSystemSettings>() ?? new VisionSystemSettings
																			   {
																				  ID=GuidFactory.FromString(typeof(VisionSystemSettings), GetSeed()),
																				  AllowVisionSystem = true
																			   };
			// Loaded apart from the others because its ID is seeded with the plain type name and
			// no "RUO" prefix, so both modes share one record.
			var interConnectSoftwareSettings = RetrieveInterConnectSoftwareSettings();
			InterconnectSoftwareSettings = interConnectSoftwareSettings ?? new InterconnectSoftwareSettings
																			 {
																				ID = GuidFactory.FromString(typeof(InterconnectSoftwareSettings), GetType().FullName),
																				IsEnabledSampleTracking = false
																			 };
			// Encrypt settings passwords if they are stored in plain text.
			EmailSettings.Password = AresEncryption.EncryptIfNeeded(EmailSettings.Password);
			// Runs on every start, after defaults are filled in, so that both loaded and new
			// passwords pass through EncryptIfNeeded.
			InterconnectSoftwareSettings.Password = AresEncryption.EncryptIfNeeded(InterconnectSoftwareSettings.Password);
			// Rebuilt here and in Save so that the connection string always follows the current
			// settings object.
			ApolloDB.ConnectionString = InterconnectSoftwareSettings.CreateConnectionString();

			// We need to update settings for human healthcare version.
			if (!_isResearchModeEnabled)
			{
				ExportSettings.ExportToPDFFile = true;
				ExportSettings.ExportToExcelFile = false;
				SetupSettings.AllowExpiredKits = false;
				SetupSettings.SaveAbortedRuns = true;
				SampleEntrySettings.SampleID = true;
				SampleEntrySettings.LotNumber = true;
			}
		}

		/// <summary>
		/// Stores all eight objects under their existing IDs. Call it only after Initialize has set
		/// storageHelper.
		/// </summary>
		public override void Save()
		{
			Validations.NotNull(storageHelper, "storageHelper");
			storageHelper.StoreObject(EmailSettings);
			storageHelper.StoreObject(ExportSettings);
			storageHelper.StoreObject(InterconnectSoftwareSettings);
			storageHelper.StoreObject(NotificationSettings);
			storageHelper.StoreObject(SampleEntrySettings);
			storageHelper.StoreObject(SanitizeSettings);
			storageHelper.StoreObject(SetupSettings);
			storageHelper.StoreObject(VisionSystemSettings);
			ApolloDB.ConnectionString = InterconnectSoftwareSettings.CreateConnectionString();
		}

		/// <summary>
		/// User approval is checked first, so when both flags are set User is returned. None is
		/// returned when neither is set.
		/// </summary>
		public Valvabex.Security.Accounts.ValvabexRoles GetRequiredLoginRoleToEditPortalData()
		{
			if (InterconnectSoftwareSettings.IsUserApprovalRequiredToEdit)
				return Valvabex.Security.Accounts.ValvabexRoles.User;
			if (InterconnectSoftwareSettings.IsAdminApprovalRequiredToEdit)
				return Valvabex.Security.Accounts.ValvabexRoles.Administrator;
			return Security.Accounts.ValvabexRoles.None;
		}
		#endregion

		#region Private
        private InterconnectSoftwareSettings RetrieveInterConnectSoftwareSettings()
		{
			Guid settings_id = GuidFactory.FromString(typeof(InterconnectSoftwareSettings), GetType().FullName);
			try
			{
				var result = storageHelper.RetrieveObject<InterconnectSoftwareSettings>(settings_id);
				_log.Info(String.Format("{0} loaded (ID:{1})", typeof(InterconnectSoftwareSettings).Name, result.ID));
				return result;
			}
			catch (Exception exception)
			{
				_log.Info(typeof(InterconnectSoftwareSettings).Name + " not found, using default (error:" + exception.Message + ")");
				return null;
			}
		}

		/// <summary>
		/// Any failure, including a missing record, yields default(T), which is null for the
		/// settings classes. A null result also reaches the catch, through result.ID.
		/// </summary>
		private T RetrieveSettings<T>() where T : IIdentifiable
		{
			Guid settings_id = GuidFactory.FromString(typeof(T), GetSeed());
			try
			{
				var result = storageHelper.RetrieveObject<T>(settings_id);
				_log.Info(String.Format("{0} loaded (ID:{1})", typeof(T).Name, result.ID));
				return result;
			}
			catch (Exception exception)
			{
				_log.Info(typeof(T).Name + " not found, using default (error:" + exception.Message + ")");
				return default(T);
			}
		}
		/// <summary>
		/// Return value used as seed when deriving a settings ID.
		/// This value must be different between the research use only version and the Human Healthcare version
		/// so we do not reuse the other version default settings.
		/// </summary>
		/// <returns>The current type name, prefixed with "RUO" when research mode is enabled.</returns>
		private string GetSeed()
		{
			// The seed follows MainWindow.IsResearchModeEnabled rather than the constructor flag.
			// With research mode on it is "RUO" plus the full name of the runtime type, so the two
			// modes derive different IDs and never load each other's records.
			if (MainWindow.IsResearchModeEnabled)
				return "RUO" + GetType().FullName;
			else
				return GetType().FullName;
		}
		#endregion
	}
}
