namespace Valvabex.ClientCore
{
    using System;
    using System.Runtime.Serialization;
    using Valvabex.Generics.Attributes;
    using Valvabex.Protocols;

    /// <summary>
    /// Represents the information about the protocol being or has been executed
    /// </summary>
    [DataContract]
    public class ProtocolRunInfo
    {
        /// <summary>
        /// Gets or sets the name of the protocol.
        /// </summary>
        /// <value>
        /// The name of the protocol.
        /// </value>
        [DataMember]
        public string ProtocolDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the protocol attributes.
        /// </summary>
        /// <value>
        /// The protocol attributes.
        /// </value>
        [DataMember]
        public ProtocolAttributes Attributes { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember]
        public SupportedVersion Version { get; set; }

        /// <summary>
        /// Gets or sets the run time.
        /// </summary>
        /// <value>
        /// The run time.
        /// </value>
        [DataMember]
        public DateTime RunDateTimeUtc { get; set; }
        
        /// <summary>
        /// Gets or sets kind unspecified version of <see cref="RunDateTimeUtc"/> property
        /// </summary>
        /// <value>
        /// The run date time unspecified.
        /// </value>
        [DataMember]
        public DateTime RunDateTimeUnspecified { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        [DataMember]
        public string UserID { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        [DataMember]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [DataMember]
        public ProtocolRunStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the abort reason.
        /// </summary>
        /// <value>
        /// The abort reason.
        /// </value>
        [DataMember]
        public string AbortReason { get; set; }

        /// <summary>
        /// Gets or sets the result identifier.
        /// </summary>
        /// <value>
        /// The result identifier.
        /// </value>
        [DataMember]
        public Guid ResultID { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has abort reason.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has abort reason; otherwise, <c>false</c>.
        /// </value>
        public bool HasAbortReason
        {
            get { return !string.IsNullOrEmpty(AbortReason); }
        }

        /// <summary>
        /// Gets the name of the protocol and its version.
        /// </summary>
        /// <value>
        /// The name of the protocol and its version.
        /// </value>
        public string ProtocolNameAndVersion
        {
            get
            {
                // Throws if Version is null, for example after deserializing data without that
                // member.
                return $"{ProtocolDisplayName} {Version.ToLongString()}";
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example: "Status: Aborted Abort Reason: timeout". A null reason prints as nothing.
            return $"Status: {Status} Abort Reason: {AbortReason}";
        }
    }
}
