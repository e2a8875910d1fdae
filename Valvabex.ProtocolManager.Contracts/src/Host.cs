/*
 * Describes a host by name, a name-derived ID and a property list; a null name becomes the machine
 * name, while an empty one is kept.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(ParameterList))]
    public class Host : IIdentifiableName
    {
        public Host(string HostName = null)
        {
            this.Name = HostName == null ? Environment.MachineName : HostName;
            // The ID is computed once here from the Host type and the name, so changing Name later
            // leaves ID unchanged.
            this.ID = GuidFactory.FromString(typeof(Host), this.Name);
            this.Properties = new ParameterList();
        }

        #region IIdentifiableName

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        #endregion

        [DataMember]
        public IParameters Properties { get; set; }
    }
}
