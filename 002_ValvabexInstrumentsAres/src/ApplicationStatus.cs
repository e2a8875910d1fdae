using System;
using System.Runtime.Serialization;

namespace Valvabex.Instruments.Ares {
    /// <summary>
    /// Identified by ID; CuedReportID points at the report this status tracks, and Guid.Empty means
    /// none is set.
    /// </summary>
    public class ApplicationStatus : Valvabex.Generics.IIdentifiable {
       
        /// <summary>
        /// Keeps track of the app status ID.
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// The ID of the cued report.
        /// </summary>
        [DataMember]
        public Guid CuedReportID { get; set; }
    }
}
