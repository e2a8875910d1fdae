/*
 * A serializable identity pair of ID and Name with protected setters. Nothing here assigns an ID,
 * so a plain new instance holds the empty Guid and fails Validate until a subclass or
 * deserialization sets one.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    [DataContract]
    public class ProtocolElementStylerID : IProtocolElementStylerID
    {
        #region IProtocolElementStylerID Members

        [DataMember]
        public Guid ID
        {
            get;
            protected set;
        }

        [DataMember]
        public string Name
        {
            get;
            protected set;
        }

        public void Validate()
        {
            Validations.NotEmptyGuid(ID, "ID");
        }

        #endregion
    }
}
