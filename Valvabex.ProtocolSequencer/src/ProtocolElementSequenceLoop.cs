/*
 * A counted loop element that holds child elements and an iteration count starting at 1. It
 * reports type Sequence, so the registry puts a trace message before its styled code when
 * auto-tracing is on.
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
     KnownType(typeof(ProtocolElementSequenceWhileLoop)),
     KnownType(typeof(ProtocolElementSequenceSet)),
     KnownType(typeof(ProtocolElementSequenceVariable))]
    public class ProtocolElementSequenceLoop : ProtocolElement, IProtocolElementSequenceLoop
    {
        public ProtocolElementSequenceLoop(string InitStylerName = null, IParameters InitParameters = null)
            :base(ProtocolElementType.Sequence, InitStylerName, InitParameters)
        {
            Elements = new List<IProtocolElement>();
            // Nothing in this class limits Iterations, so zero or negative values are stored as
            // given.
            Iterations = 1;
        }

        #region IProtocolElementSequenceLoop Members

        [DataMember]
        public List<IProtocolElement> Elements
        {
            get;
            set;
        }

        [DataMember]
        public int Iterations
        {
            get;
            set;
        }        

        #endregion
    }
}
