using System;
using System.Configuration;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    ///  Represents the configuration for the implementation of the Storage Manager service
    /// </summary>
    [Contains (Key = "StorageProvider", Type = typeof (string))]
    [Contains (Key = "DisableImmutableProtection", Type = typeof (bool))]
    [Contains (Key = "DisableAdminProtection", Type = typeof (bool), Optional = true)]
    [Contains (Key = "AutoImportPath", Type = typeof (string), Optional = true)]
    public class StorageManagerConfig : ParameterList
    {
        /// <summary>
        /// Constructs default instance
        /// </summary>
        public StorageManagerConfig()
        {
            // Default
            AddAsParameter ("AutoImportPath", StorageManagerAutoImporter.DEFAULT_PATH);
        }

        /// <summary>
        /// Validates contract integrity
        /// </summary>
        public override void Validate()
        {
            // Enforce existence of 'StorageProvider' parameter
            IParameter storageProvider;
            Validations.IsTrue (TryGetValue ("StorageProvider", out storageProvider),
                new ConfigurationErrorsException ("Storage Provider is missing"));

            StorageProviderName val;
            if (Enum.TryParse (storageProvider.AsString, out val) && val == StorageProviderName.Hybrid)
            {
                // Which database folder
                Enum.TryParse (ConfigurationManager.AppSettings["StorageSpecialFolder"], out Environment.SpecialFolder specialFolder);
                var specialFolderName = Environment.GetFolderPath (specialFolder);
                var databaseFolder = System.IO.Path.Combine (specialFolderName, ConfigurationManager.AppSettings["DatabaseFolder"]);

                // No migration log? go with FileIO
                StorageProviderName newVal = StorageProviderName.FileIO;

                // Set to LiteDb if conditions met
                if (System.IO.Directory.Exists (databaseFolder))
                {
                    if (System.IO.File.Exists (System.IO.Path.Combine (databaseFolder, "migration.log")))
                        newVal = StorageProviderName.LiteDB;
                }

                // Update (the application settings are read-only at run time; every reader of this
                // configuration resolves Hybrid the same way)
                this.AddAsParameter ("StorageProvider", newVal.ToString());
            }

            // Logging
            m_Logger.Info ("Configured with: " + this.ToString());

            // Other default behavior
            base.Validate();
        }

        #region Privates

        private log4net.ILog m_Logger = Log.Initialize();

        #endregion
    }
}
