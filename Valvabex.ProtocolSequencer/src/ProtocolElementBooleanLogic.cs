/*
 * An element that holds a list of child elements and a boolean operation, which defaults to And.
 * It reports type Logic to the base, so the registry's automatic tracing adds no trace message in
 * front of it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    [DataContract(Namespace = ""),
     KnownType(typeof(ProtocolElementConditional))]
    public class ProtocolElementBooleanLogic : ProtocolElement, IProtocolElementBooleanLogic
    {
        /// <summary>
        /// The parameter called Type sets LogicType. The inherited Type property is always Logic
        /// for this class.
        /// </summary>
        public ProtocolElementBooleanLogic(ProtocolElementBooleanOperation Type = ProtocolElementBooleanOperation.And, string InitStylerName = null, IParameters InitParameters = null)
            : base(ProtocolElementType.Logic, InitStylerName, InitParameters)
        {
            Elements = new List<IProtocolElement>();
            LogicType = Type;
        }

        #region IProtocolElementBooleanLogic Members

        [DataMember]
        public List<IProtocolElement> Elements
        {
            get;
            set;
        }

        [DataMember]
        public ProtocolElementBooleanOperation LogicType
        {
            get;
            set;
        }

        #endregion
    }
}
