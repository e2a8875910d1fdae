namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Packages are encrypted with MethodPackagePassphraseCSC, or with RuoMethodPackagePassphrase
    /// when the kit is RUO. Reading looks the passphrase up through PackageCreator's table.
    /// </summary>
    public static class AresConstants
    {
        /// <summary>The passphrase for the method packages</summary>
        public const string MethodPackagePassphraseCSC = "<method-package-passphrase>";

        /// <summary>The passphrase for the RUO method packages</summary>
        public const string RuoMethodPackagePassphrase = "<ruo-method-package-passphrase>";
        
        /// <summary>Kit Type for RUO</summary>
        public const string KitTypeRUO = "RUO";

        /// <summary>
        /// The volume name for Ares CSC.
        /// </summary>
        public const string VolumeNameCSC = "AresCSC";

        /// <summary>Part number for Ares</summary>
        public const string PartNumber = "AS6000";

        /// <summary>
        /// The application name for Ares CSC.
        /// </summary>
        public const string ApplicationName = "Maxwell CSC";
    }
}
