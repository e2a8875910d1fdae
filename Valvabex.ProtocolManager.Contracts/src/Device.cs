/*
 * Holds a device's name, class name, ID and property list for WCF data-contract serialization;
 * KnownType lets the concrete ParameterList travel where Properties is typed as IParameters.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Communication;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{

    [DataContract(Namespace = "")]
    [KnownType(typeof(ParameterList))]
    public class Device : IPortID
    {
        public Device(string DeviceName, string DeviceClassName, Guid DeviceID)
        {
            // Name and class name are checked by Validations.NotNullNorEmpty, and the ID is kept
            // as given. A deserialized Device skips this constructor, so its members hold only
            // what the data carried.
            this.Name = Validations.NotNullNorEmpty(DeviceName, "DeviceName");
            this.ClassName = Validations.NotNullNorEmpty(DeviceClassName, "DeviceClassName");
            this.ID = DeviceID;
            this.Properties = new ParameterList();
        }

        #region IIdentifiableName

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        #endregion

        #region IPortID

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public IParameters Properties { get; set; }

        #endregion
    }
}
