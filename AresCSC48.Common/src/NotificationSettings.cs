/*
 * Serializable notification settings: an email address and four switches that turn email or sound
 * notifications on or off for extractions that complete or are aborted, identified by a Guid
 * through IIdentifiable.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    using Valvabex.Generics;

    [DataContract]
    public class NotificationSettings : IIdentifiable
    {
        [DataMember]
        public string UserEmail { get; set; }

        [DataMember]
        public bool AllowCompleteExtractionEmailNotification { get; set; }

        [DataMember]
        public bool AllowAbortedExtractionEmailNotification { get; set; }

        [DataMember]
        public bool AllowCompleteExtractionSoundNotification { get; set; }

        [DataMember]
        public bool AllowAbortedExtractionSoundNotification { get; set; }

        #region IIdentifiable Members

        [DataMember]
        public Guid ID { get; set; }

        #endregion
    }
}
