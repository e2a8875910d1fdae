/*
 * Data contract for SMTP mail settings: sender user name and address, password, server, port and
 * SSL flag, identified by a Guid ID through IIdentifiable and serialized through its DataMember
 * properties.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
    [DataContract]
    public class EmailSettings : IIdentifiable
    {
        [DataMember]
        public string MailSenderUserName { get; set; }

        [DataMember]
        public string MailSender { get; set; }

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
