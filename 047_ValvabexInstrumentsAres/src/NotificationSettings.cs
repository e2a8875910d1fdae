using Valvabex.Generics;
using System;
using System.Runtime.Serialization;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// This class defines the email and sound settings to be stored in an SQL database
    /// </summary>
    [DataContract]
    public class NotificationSettings : IIdentifiable
    {
        /// <summary>
        /// Field names and types are part of the stored contract; changing them affects settings
        /// records that already exist.
        /// </summary>
        [DataMember]
        public string UserEmail { get; set; }
        /// <summary>
        /// Completion and abort events each have their own email and sound switches, all false by
        /// default.
        /// </summary>
        [DataMember]
        public bool AllowCompleteExtractionEmailNotification { get; set; }
        [DataMember]
        public bool AllowAbortedExtractionEmailNotification { get; set; }
        [DataMember]
        public bool AllowCompleteExtractionSoundNotification { get; set; }
        [DataMember]
        public bool AllowAbortedExtractionSoundNotification { get; set; }
        [DataMember]
        public Guid ID { get; set; }


    }
}
