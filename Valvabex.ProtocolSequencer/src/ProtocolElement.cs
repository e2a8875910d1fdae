/*
 * The base node of a protocol element tree. Each element gets a fresh random ID, a depth of zero,
 * a fixed element type, an optional styler name, and a parameter list of its own. Any parameters
 * passed in are handed to Copy on that new list instead of being stored.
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

    [DataContract(Namespace = ""),
     KnownType(typeof(ProtocolElementParameters))]
    public class ProtocolElement : IProtocolElement
    {
        public ProtocolElement(ProtocolElementType InitType, string InitStylerName = null, IParameters InitParameters = null)
        {
            ID = Guid.NewGuid();
            Depth = 0;
            Type = InitType;
            StylerName = InitStylerName;
            // A new list is always created, so the element never holds the caller's parameter
            // object itself.
            Parameters = new ProtocolElementParameters();
            if (InitParameters != null)
            {
                Parameters.Copy(InitParameters);
            }
        }

        #region IProtocolElement Members

        [DataMember]
        public IParameters Parameters
        {
            get;
            internal set;
        }

        [DataMember]
        public Guid ID
        {
            get;
            internal set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        public void Validate()
        {
            // Deserialization does not run the constructor, so an element read back without an ID
            // keeps the empty Guid and fails here.
            Validations.NotEmptyGuid(ID, "ID");
        }

        [DataMember]
        public ProtocolElementType Type
        {
            get;
            internal set;
        }

        [DataMember]
        public string StylerName
        {
            get;
            internal set;
        }

        /// <summary>
        /// Depth has no DataMember, so it is not serialized. ProtocolStylerEngine.Preprocess
        /// recomputes it from tree position before styling.
        /// </summary>
        public int Depth
        {
            get;
            internal set;
        }

        #endregion
    }
}
