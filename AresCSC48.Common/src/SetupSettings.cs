/*
 * Serializable setup switches for allowing expired kits, allowing result deletion and saving
 * aborted runs, identified by a Guid through IIdentifiable.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    using Generics;

    [DataContract]
    public class SetupSettings : IIdentifiable
    {
        [DataMember]
        public bool AllowExpiredKits { get; set; }

        [DataMember]
        public bool AllowResultDeletion { get; set; }

        [DataMember]
        public bool SaveAbortedRuns { get; set; }

        #region IIdentifiable Members

        [DataMember]
        public Guid ID { get; set; }

        #endregion
    }
}
