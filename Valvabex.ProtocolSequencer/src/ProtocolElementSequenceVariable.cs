/*
 * A Sequence-type element that stores an indexer name and a variable name beside its list of child
 * elements. Both strings may stay null, and the list starts empty. Auto-trace adds a message
 * before it, as it does for other Sequence elements.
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
     KnownType(typeof(ProtocolElementSequenceWhileLoop))]
    public class ProtocolElementSequenceVariable : ProtocolElement, IProtocolElementSequenceVariable
    {
        public ProtocolElementSequenceVariable(string SeqIndexer = null, string SeqVariableName = null,string InitStylerName = null, IParameters InitParameters = null)
            : base(ProtocolElementType.Sequence, InitStylerName, InitParameters)
        {
            // The list always exists after construction, so depth stamping and list styling can
            // walk it directly.
            Elements = new List<IProtocolElement>();
            Indexer = SeqIndexer;
            // No check is made on either name here, so empty or null values reach whichever styler
            // handles this element.
            VariableName = SeqVariableName;
        }

        #region IProtocolElementSequenceValue Members

        [DataMember]
        public List<IProtocolElement> Elements
        {
            get;
            set;
        }

        [DataMember]
        public string Indexer
        {
            get;
            set;
        }

        [DataMember]
        public string VariableName
        {
            get;
            set;
        }

        #endregion
    }
}
