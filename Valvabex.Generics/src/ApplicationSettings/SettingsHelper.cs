using System;
namespace Valvabex.Generics.ApplicationSettings
{
	using Exports;
	using log4net;
	using System.IO;
	
    /// <summary>
    /// Application Settings specific code for the Generics Utilities
    /// </summary>
    public class SettingsHelper : ISettingsHelper
    {
        /// <summary>
        /// The log4net object initialized in ILog
        /// </summary>
        protected ILog _log;
		
        /// <summary>
        /// The Generics Utilities ExportSettings
        /// </summary>
        /// <value>The export settings.</value>
		public IExportSettings ExportSettings {
			get;
			protected set;
		}
		
        /// <summary>
        /// The storage helper
        /// </summary>
        protected IStorageHelper storageHelper;

        /// <summary>
        /// Builds defaults keyed on the type name, so ExportSettings is never null, even before
        /// Initialize. This also creates the export folders.
        /// </summary>
        public SettingsHelper()
        {
            this._log = Log.Initialize();

            var guid = GuidFactory.FromString(typeof(ExportSettings), this.GetType().FullName);
            this.InitializeDefaultExportSettings(guid);
        }

        public virtual void Initialize(IStorageHelper storage_helper, string identifier = null)
        {
            this.storageHelper = storage_helper;
            Validations.NotNull(this.storageHelper, "storageHelper");

            // A null identifier gives the same ID as the constructor's defaults, so every instance
            // of one type shares one stored record.
            var guid = GuidFactory.FromString(typeof(ExportSettings), identifier ?? this.GetType().FullName);

            // try to retrieve the Helper-specific ExportSettings from the storage, if not there, create and save it
            
			try
			{
			   // If retrieval throws, the constructor's defaults stay in place. The null check
			   // below is then skipped and nothing is saved.
			   this.ExportSettings = this.storageHelper.RetrieveObject<ExportSettings>(guid);
			}
			catch
			{ _log.Warn("No ExportSettings found in storage, using default"); }
			
            // did we retrieve the settings?  
            if (this.ExportSettings == null)
            {
                // The defaults are rebuilt with this guid so the saved record carries the
                // identifier-based ID.
                this.InitializeDefaultExportSettings(guid);

                // create and save it so that it works the next time
                this.Save();
            }
            // yes, we did, just make sure the ID is set 
            else
            {
                ((ExportSettings)this.ExportSettings).ID = guid;
            }
        }

        /// <summary>
        /// Each folder has its own try, so one failure does not stop the rest. Failures are logged
        /// and never thrown. CreateDirectory does nothing for an existing folder, so repeating the
        /// shared path is harmless.
        /// </summary>
        private void InitializeDefaultExportSettings(Guid id)
        {
            // With the fixed folder, three paths are "C:\Exports" and logs go under
            // "C:\Exports\Logs".
            this.ExportSettings = new ExportSettings() {
                ID = id,
                AutoExportPath = this.DefaultExportFolder,
                ExportPath = this.DefaultExportFolder,
                LastBrowsedExportPath = this.DefaultExportFolder,
                LogsExportPath = Path.Combine(this.DefaultExportFolder, "Logs")
            };
            
            // make sure the directories exist
            try
            {
                Directory.CreateDirectory(this.ExportSettings.AutoExportPath);
            }
            catch(Exception e)
            {
                this._log.Warn(string.Format("Create {0} Directory failed", this.ExportSettings.AutoExportPath), e);
            }

            try
            {
                Directory.CreateDirectory(this.ExportSettings.ExportPath);
            }
            catch(Exception e)
            {
                this._log.Warn(string.Format("Create {0} Directory failed", this.ExportSettings.ExportPath), e);
            }

            try
            {
                Directory.CreateDirectory(this.ExportSettings.LastBrowsedExportPath);
            }
			catch(Exception e)
			{
				_log.Warn(string.Format("Create {0} Directory failed", this.ExportSettings.LastBrowsedExportPath), e);
			}

            try
			{
				Directory.CreateDirectory(this.ExportSettings.LogsExportPath);
			}
			catch(Exception e)
			{
				_log.Warn(string.Format("Create {0} Directory failed", this.ExportSettings.LogsExportPath), e);
			}
        }

        /// <summary>
        /// Gets the default export folder.
        /// </summary>
        /// <value>The default export folder.</value>
        public string DefaultExportFolder
        {
            get
            {
                return "C:\\Exports";
            }
        }
		
        /// <summary>
        /// Store all the current settings
        /// </summary>
        public virtual void Save()
        {
            // Calling Save before Initialize fails here because no storage helper is set yet.
            Validations.NotNull(this.storageHelper, "storageHelper");
            storageHelper.StoreObject(this.ExportSettings);
        }
    }
}
