/*
 * A branch element that holds a required condition element plus Then and Else child lists, both of
 * which start empty. It reports type Sequence, so auto-trace puts a message before it. The
 * engine's Preprocess sets depths on both lists through IProtocolElementIfThenElse.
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

    /// <summary>
    /// These KnownType entries let the DataContract serializer rebuild the concrete subclasses held
    /// in the IProtocolElement members and lists.
    /// </summary>
    [DataContract(Namespace = ""),
     KnownType(typeof(ProtocolElement)),
     KnownType(typeof(ProtocolElementSequenceLoop)),
     KnownType(typeof(ProtocolElementBooleanLogic)),
     KnownType(typeof(ProtocolElementConditional)),
     KnownType(typeof(ProtocolElementSequenceLoop)),
     KnownType(typeof(ProtocolElementSequenceSet)),
     KnownType(typeof(ProtocolElementSequenceVariable))]
    public class ProtocolElementIfThenElse : ProtocolElement, IProtocolElementIfThenElse
    {
        public ProtocolElementIfThenElse(IProtocolElement IfConditional, string InitStylerName = null, IParameters InitParameters = null)
            : base(ProtocolElementType.Sequence, InitStylerName, InitParameters)
        {
            // Validations.NotNull returns its argument, so a constructed branch always has a
            // condition. The setter itself takes any value later.
            Conditional = Validations.NotNull(IfConditional, "Conditional");
            Then = new List<IProtocolElement>();
            Else = new List<IProtocolElement>();
        }

        #region IProtocolElementIfThenElse Members

        [DataMember]
        public IProtocolElement Conditional
        {
            get;
            set;
        }

        [DataMember]
        public List<IProtocolElement> Then
        {
            get;
            set;
        }

        [DataMember]
        public List<IProtocolElement> Else
        {
            get;
            set;
        }

        #endregion
    }
}
