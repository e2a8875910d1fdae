namespace Valvabex.Instruments.Ares.Properties
{
	/// <summary>
	/// The application's settings (App.config applicationSettings/userSettings section
	/// "Valvabex.Instruments.Ares.Properties.Settings").
	/// </summary>
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("30")]
		public int PortalCheckIntervalInSeconds
		{
			get { return ((int)(this["PortalCheckIntervalInSeconds"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("False")]
		public bool AssertProductionTest
		{
			get { return ((bool)(this["AssertProductionTest"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("False")]
		public bool IsTestCodeEnabled
		{
			get { return ((bool)(this["IsTestCodeEnabled"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string BarcodePrePopulatedValue
		{
			get { return ((string)(this["BarcodePrePopulatedValue"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string SampleIDPrePopulatedValue
		{
			get { return ((string)(this["SampleIDPrePopulatedValue"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string CartridgeIDPrePopulatedValue
		{
			get { return ((string)(this["CartridgeIDPrePopulatedValue"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string ElutionTubeIDPrePopulatedValue
		{
			get { return ((string)(this["ElutionTubeIDPrePopulatedValue"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string FirstCustomScannedFieldPrePopulatedValue
		{
			get { return ((string)(this["FirstCustomScannedFieldPrePopulatedValue"])); }
		}

		[global::System.Configuration.ApplicationScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string SecondCustomScannedFieldPrePopulatedValue
		{
			get { return ((string)(this["SecondCustomScannedFieldPrePopulatedValue"])); }
		}

		[global::System.Configuration.UserScopedSetting()]
		[global::System.Configuration.DefaultSettingValue("")]
		public string TestCodeScript
		{
			get { return ((string)(this["TestCodeScript"])); }
			set { this["TestCodeScript"] = value; }
		}
	}
}
