/*
 * Serializable status record pairing an identifier with the identifier of a cued report.
 */
using System;

namespace Valvabex.Instruments.Ares
{
    using Generics;
    using System.Runtime.Serialization;

    /// <summary>
    /// status of the application
    /// </summary>
    public class ApplicationStatus : IIdentifiable
    {
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public Guid CuedReportID { get; set; }
    }
}
