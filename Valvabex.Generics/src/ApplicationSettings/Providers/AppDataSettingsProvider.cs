namespace Valvabex.Generics.ApplicationSettings.Providers
{
	using ApplicationSettings.Containers;
	using Valvabex.Generics.Containers;
	using Interfaces;
	
    using System;
	using System.IO;
	
    /// <summary>
    /// Settings provider reading and writing settings to application data directory
    /// </summary>
	public class AppDataSettingsProvider : IApplicationSettingsProvider
	{
		#region Path
		
        /// <summary>
        /// Gets the path of the xml file
        /// </summary>
		public string Path
		{
			get
			{
                // There is one file per scope, for example
                // LocalApplicationData\Valvabex\ApplicationSettings.xml when user-specific. Every
                // provider instance in that scope shares it, and rows are told apart by
                // Identifier.
                return System.IO.Path.Combine(
                    Environment.GetFolderPath(UserSpecific ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.CommonApplicationData),
                    "Valvabex",
				    FileName);
			}
		}

		#endregion

		#region FullSyncOnWrite
		
        /// <summary>
        /// Indicates based on future settings providers if this repository requires a complete settings file for writing or if writing a specific setting will do.
        /// </summary>
		public bool FullSyncOnWrite
		{
			get
			{
				// Always true, because every write rewrites the whole file with the rows of all
				// identifiers.
				return true;
			}
        }

		#endregion
		
		#region Constructor
		
        /// <summary>
        /// Initializes a new instance of the AppDataSettingsProvider class.
        /// </summary>
        /// <param name="user_specific">indicates if the settings are to be user specific or shared for all users of the current machine.</param>
		public AppDataSettingsProvider(bool user_specific)
        {
			// This overload leaves Identifier null.
			FileName = "ApplicationSettings.xml";

            UserSpecific = user_specific;
		}

		/// <summary>
		/// Initializes a new instance of the AppDataSettingsProvider class.
		/// </summary>
		/// <param name="identifier">
        /// A <see cref="System.String"/> unique for this provider instance
        /// </param>
		/// <param name='user_specific'>
        /// indicates if the settings are to be user specific or shared for all users of the current machine.
        /// </param>	
		public AppDataSettingsProvider(String identifier, bool user_specific)
		{
			FileName = "ApplicationSettings.xml";
			Identifier = identifier;
			UserSpecific = user_specific;
		}
		#endregion
		
		#region Data

		// the dataset to wrap the stored data
        private AppDataSettingsDataset dataset = new AppDataSettingsDataset();

        /// <summary>
        /// The defined XML file name to write the settings to.  
        /// </summary>		
		public readonly String FileName;
		
		/// <summary>
		/// The unique identifier for this file
		/// </summary>
		public readonly String Identifier;
		
        /// <summary>
        /// Indicates if the settings are to be user specific or shared for all users of the current machine.
        /// This setting affects where the file is placed.
        /// </summary>
		public readonly bool UserSpecific;
		#endregion
		
		#region Public methods
		
        /// <summary>
        /// Reads all settings from Path
        /// </summary>
        /// <param name='settings'>
        /// will contain all settings
        /// </param>
        public void ReadAll(out IApplicationSettingsContainer settings)
        {
            // The lock only serializes calls on this instance. Other instances or processes using
            // the same file are not covered.
            lock(this)
            {
                // The file is reread on every call so changes written by others show up.
                this.ReadFile();
                
                settings = new DefaultSettingsContainer();
                
                foreach(var row in dataset.Settings.Rows)
                {
                    // Skip rows that belong to other identifiers in the shared file.
                    if (((AppDataSettingsDataset.SettingsRow)row).Identifier == this.Identifier)
                    {
                        settings.Add(((AppDataSettingsDataset.SettingsRow)row).Name, new Parameter
                        {
                            Name = ((AppDataSettingsDataset.SettingsRow)row).Name,
                            Value = ((AppDataSettingsDataset.SettingsRow)row).Value
                        });
                    }
                }
            }
        }
		
		private void ReadFile()
		{
	        // Clearing first keeps rows deleted from the file from lingering in memory.
	        dataset.Clear();
	        // A missing file yields an empty container rather than an error.
	        if(File.Exists(this.Path))
			{
				dataset.ReadXml(this.Path);
			}
		}

        /// <summary>
        /// Removes a setting from the store
        /// </summary>
        /// <param name='name'>
        /// the name of the setting to remove
        /// </param>
		public void Remove(string name)
		{
            // The file is reread first so rows written by others are kept.
            lock(this)
            {
                this.ReadFile();
                // do we have it?
                var row = this.dataset.Settings.Rows.Find(new object[] { name, this.Identifier }) as AppDataSettingsDataset.SettingsRow;
                if (row == null)
                {
                    // An unknown name returns without touching the file.
                    return;
                }

                // remove the row
                this.dataset.Settings.Rows.Remove(row);
                // The row was loaded from or written to this path, so its folder already exists.
                this.dataset.WriteXml(this.Path);
            }
		}

        /// <summary>
        /// Write all settings to path
        /// </summary>
        /// <param name='settings'>
        /// contains the settings to write
        /// </param>		
        public void WriteAll(IApplicationSettingsContainer settings)
        {
            // The file is reread first so rows written by others are kept. Settings absent
            // from the container are kept, not deleted.
            lock(this)
            {
                this.ReadFile();
                // make sure path exists
                var fn = System.IO.Path.GetDirectoryName(this.Path);
                // Creates the Valvabex folder on the first write.
                if (!Directory.Exists(fn))
                {
                    Directory.CreateDirectory(fn);
                }

                // create a row for each setting
                foreach(var key in settings.Keys)
                {
                    // Find looks up name plus identifier. An existing row is updated in place,
                    // otherwise one is added, so a name never appears twice per identifier.
                    var row = this.dataset.Settings.Rows.Find(new object[] { key, this.Identifier}) as AppDataSettingsDataset.SettingsRow;
                    if(row == null)
                    {
                        // Values are stored as strings through AsString.
                        dataset.Settings.AddSettingsRow(key, this.Identifier, settings[key].AsString);
                    }
                    else
                    {
                        row["Value"] = settings[key].AsString;
                    }
                }

                // write the file
                dataset.WriteXml(this.Path);
            }
        }
        #endregion
    }
}
