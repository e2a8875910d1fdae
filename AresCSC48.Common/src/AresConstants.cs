namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Movable axes of the instrument
    /// </summary>
    public enum AresAxes
        {
        /// <summary>
        /// None marks that no axis is selected.
        /// </summary>
        None, 
            
        PlungerBar, 
            
        MagnetBar, 
            
        Tray
        };   
 

    /// <summary>
    /// Constant values shared across the application
    /// </summary>
    public static class AresConstants
        {
        /// <summary>
        /// This passphrase is not in PackageCreator's table. Changing any passphrase makes packages
        /// already written with it unreadable.
        /// </summary>
        public const string MethodPackagePassphrase = "Ares.48";

        /// <summary>
        /// PackageCreator uses this as the encryption key for Ares48 packages, both when writing
        /// and when reading.
        /// </summary>
        public const string AresCSC48MethodPackagePassphrase = "AresCSC.48";

        public const string VolumeName = "AresCSC48";

        public const string PartNumber = "AS8000";
        
        public const string ApplicationName = "Maxwell CSC 48";
        }

    /// <summary>
    /// Instrument variants
    /// </summary>
    public enum AresInstrumentType
        {
        /// <summary>
        /// Only Ares48 has entries in PackageCreator's tables. Other values fail there with
        /// KeyNotFoundException.
        /// </summary>
        AresCSC,
        AresRSC,
        AresFSC,
        Ares48
        }


    }
