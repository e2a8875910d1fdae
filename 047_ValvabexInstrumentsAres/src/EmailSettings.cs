using Valvabex.Generics;
using System;
using System.Runtime.Serialization;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// This class defines the email settings to be stored in an SQL database
    /// </summary>
    [DataContract]
    public class EmailSettings : IIdentifiable
    {
        /// <summary>
        /// Fields marked DataMember make up the stored contract. Renaming a property breaks records
        /// that were already saved.
        /// </summary>
        [DataMember]
        public string MailSenderUserName { get; set; }

        [DataMember]
        public string MailSender { get; set; }

        /// <summary>
        /// Nothing in this class encrypts or decrypts the password; the value is stored exactly as
        /// set.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string SMTPServer { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public bool IsSSLEncrypted { get; set; }

        [DataMember]
        public Guid ID { get; set; }
    }
}
