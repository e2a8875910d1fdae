/*
 * A loop element controlled by a condition: a required condition element plus a list of child
 * elements, with type Sequence. The KnownType list covers the subclasses that may sit in
 * Conditional or Elements when the loop is serialized.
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
     KnownType(typeof(ProtocolElement)),
     KnownType(typeof(ProtocolElementSequenceLoop)),
     KnownType(typeof(ProtocolElementBooleanLogic)),
     KnownType(typeof(ProtocolElementConditional)),
     KnownType(typeof(ProtocolElementSequenceLoop)),
     KnownType(typeof(ProtocolElementSequenceSet)),
     KnownType(typeof(ProtocolElementSequenceVariable))]
    public class ProtocolElementSequenceWhileLoop : ProtocolElement, IProtocolElementSequenceWhileLoop
    {
        public ProtocolElementSequenceWhileLoop(IProtocolElement WhileConditional, string InitStylerName = null, IParameters InitParameters = null)
            : base(ProtocolElementType.Sequence, InitStylerName, InitParameters)
        {
            // A null condition throws here because NotNull validates and returns its argument. The
            // public setter can still replace it afterwards.
            Conditional = Validations.NotNull(WhileConditional, "Conditional");
            // Elements starts empty rather than null, so code that walks the tree can loop over it
            // at once.
            Elements = new List<IProtocolElement>();
        }

        #region IProtocolElementSequenceLoop Members

        [DataMember]
        public List<IProtocolElement> Elements
        {
            get;
            set;
        }

        [DataMember]
        public IProtocolElement Conditional
        {
            get;
            set;
        }

        #endregion
    }
}
