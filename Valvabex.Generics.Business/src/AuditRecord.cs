/*
 * Describes one audited operation as a data-contract record: its ID, operation name, outcome, a
 * UTC timestamp, an optional identity and an optional message. Name returns Operation, so the
 * record can be used as a named item. Validate requires a non-empty ID and operation. ToString
 * joins every field into one semicolon-separated line for logging.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Security;
using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
    [DataContract(Namespace = "")]
    public class AuditRecord : IValidate, IIdentifiable, INameable
    {
        public AuditRecord()
        {
            // Stamped in UTC when the record is created; ToString converts it to local time only
            // for display, and the stored value stays UTC.
            TimeStamp = DateTime.UtcNow;
        }

        [DataMember(IsRequired = true)]
        public Guid ID { get; set; }
        public string Name { get { return Operation; } }
        [DataMember(IsRequired = true)]
        public string Operation { get; set; }
        [DataMember(IsRequired = true)]
        public AuditItemOperationResult Result { get; set; }
        [DataMember(IsRequired = true)]
        public DateTime TimeStamp { get; set; }
        [DataMember]
        public Identity Identity { get; set; }
        [DataMember]
        public string Message { get; set; }

        public void Validate()
        {
            Validations.NotEmptyGuid(ID, "ID");
            Validations.NotNullNorEmpty(Operation, "Operations");
        }

        public override string ToString()
        {
            // A null Message or Identity becomes an empty field, so a record without them still
            // prints all six slots, with empty gaps.
            string message = Message != null ? Message : "";
            string identity = Identity != null ? Identity.Name : "";
            return string.Format("AuditRecord: {0}; {1}; {2}; {3}; {4}; {5}",
                Operation, message, Result, identity, TimeStamp.ToLocalTime(), ID);
        }
    }
}
