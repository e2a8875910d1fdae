/*
 * Identifies a named audit scope by ID, name and UTC creation time. Validate requires a non-empty
 * ID and name, and ToString yields "ID; Name; local time".
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Valvabex.Generics.Business
{
    [DataContract(Namespace = "")]
    public class AuditScope : IValidate, IIdentifiableName
    {
        public AuditScope()
        {
            // Set in UTC on construction, so a scope is timestamped even before any caller assigns
            // TimeStamp.
            TimeStamp = DateTime.UtcNow;
        }

        [DataMember(IsRequired = true)]
        public Guid ID { get; set; }
        [DataMember(IsRequired = true)]
        public DateTime TimeStamp { get; set; }
        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        public void Validate()
        {
            Validations.NotEmptyGuid(ID, "ID");
            Validations.NotNullNorEmpty(Name, "Name");
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Only the printed copy is converted to local time; the stored TimeStamp stays UTC.
            sb.Append(ID + "; " + Name + "; " + TimeStamp.ToLocalTime());

            return sb.ToString();
        }
    }
}
