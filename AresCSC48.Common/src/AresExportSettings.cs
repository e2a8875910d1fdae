namespace Valvabex.Instruments.Ares
{
    using Generics;
    using Generics.Exports;
    using Instruments.Ares.Properties;
    using System.Runtime.Serialization;

    /// <summary>
    /// Export settings for AresCSC
    /// </summary>
    [DataContract]
    public class AresExportSettings : ExportSettings
    {
        /// <summary>
        /// Export allowance
        /// </summary>
        [DataMember]
        public bool AllowAutoExport { get; set; }

        /// <summary>
        /// Export to Pdf
        /// </summary>
        [DataMember]
        public bool ExportToPDFFile { get; set; }

        /// <summary>
        /// Export to excel
        /// </summary>
        [DataMember]
        public bool ExportToExcelFile { get; set; }
      
      /// <summary>
      /// Ares' report export folder
      /// </summary>
      [DataMember]
      public string AresDefaultExportFolder { get; set; }
    }
}
