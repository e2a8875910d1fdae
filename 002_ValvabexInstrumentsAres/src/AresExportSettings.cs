using Valvabex.Generics.Exports;
using System;
using System.Runtime.Serialization;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Export options persisted with the settings; PDF and Excel can be enabled independently.
    /// </summary>
    [DataContract]
    public class AresExportSettings : ExportSettings
    {
        /// <summary>
        /// Determines if this export setting will allow auto-exporting run reports to files.
        /// </summary>
        [DataMember]
        public bool AllowAutoExport { get; set; }

        /// <summary>
        /// Determines if this export setting will export run reports to PDF file.
        /// </summary>
        [DataMember]
        public Boolean ExportToPDFFile { get; set; }

        /// <summary>
        /// Determines if this export setting will export run reports to Excel file.
        /// </summary>
        [DataMember]
        public Boolean ExportToExcelFile { get; set; }

        /// <summary>
        /// Determines default export folder.
        /// </summary>
        [DataMember]
        public String AresDefaultExportFolder { get; set; }
    }
}
