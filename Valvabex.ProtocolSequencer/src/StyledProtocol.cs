/*
 * A protocol subtype that keeps generated code together with the element tree it came from, plus
 * raw step bytes and a parameter set of its own. The engine fills Code, CodeType and
 * SourceElement, and Restyle styles SourceElement again.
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
     KnownType(typeof(ProtocolElement)),
     KnownType(typeof(ProtocolElementSequenceLoop)),
     KnownType(typeof(ProtocolElementSequenceWhileLoop)),
     KnownType(typeof(ProtocolElementIfThenElse))]
    public class StyledProtocol : Protocol, IStyledProtocol
    {
        public StyledProtocol() 
        { 
            Parameters = new StyledProtocolParameters();
            // The OR keeps any attribute bits the base constructor set and adds the StyledProtocol
            // flag.
            Attributes |= ProtocolAttributes.StyledProtocol;
        }
        public StyledProtocol(IProtocol Source) : base(Source) 
        {
        }

        #region IStyledProtocol Members

        /// <summary>
        /// The root element tree is serialized with the code, so the KnownType list above names the
        /// element subclasses it may contain.
        /// </summary>
        [DataMember]
        public ProtocolElement SourceElement
        {
            get;
            set;
        }

        [DataMember]
        public byte[] SourceSteps
        {
            get;
            set;
        }

        [DataMember]
        public StyledProtocolParameters Parameters
        {
            get;
            set;
        }

        #endregion
    }
}
