/*
 * An element that carries a comparison kind, EqualTo by default. It reports type Logic, like the
 * boolean element, so the registry's auto-trace step skips it and styles only its own output.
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
     KnownType(typeof(ProtocolElement))]
    public class ProtocolElementConditional : ProtocolElement, IProtocolElementConditional
    {
        public ProtocolElementConditional(ProtocolElementComparison Type = ProtocolElementComparison.EqualTo, string InitStylerName = null, IParameters InitParameters = null)
            : base(ProtocolElementType.Logic, InitStylerName, InitParameters)
        {
            ComparisonType = Type;
        }

        #region IProtocolElementCondition Members

        [DataMember]
        public ProtocolElementComparison ComparisonType
        {
            get;
            set;
        }

        #endregion
    }
}
