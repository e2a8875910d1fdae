namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    using Valvabex.Generics;

    /// <summary>
    /// Class EmailSettings.
    /// Implements the <see cref="Valvabex.Generics.IIdentifiable" />
    /// </summary>
    /// <seealso cref="Valvabex.Generics.IIdentifiable" />
    [DataContract]
    public class EmailSettings : IIdentifiable
    {
        /// <summary>
        /// Gets or sets the mail sender user name.
        /// </summary>
        /// <value>The mail sender user name.</value>
        [DataMember]
        public string MailSenderUserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the mail sender.
        /// </summary>
        /// <value>The mail sender.</value>
        [DataMember]
        public string MailSender
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [DataMember]
        public string Password
        {
            // The password is a plain string data member, so it is serialized with the other
            // fields.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SMTP server.
        /// </summary>
        /// <value>The SMTP server.</value>
        [DataMember]
        public string SMTPServer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [DataMember]
        public int Port
        {
            // Port is an int and defaults to 0 when it is not set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is SSL encrypted.
        /// </summary>
        /// <value><c>true</c> if this instance is SSL encrypted; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsSSLEncrypted
        {
            // When false the settings carry no request for an encrypted connection.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public Guid ID
        {
            // ID comes from IIdentifiable and identifies these settings in storage; it stays empty
            // unless assigned.
            get;
            set;
        }
    }
}
