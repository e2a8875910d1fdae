/*
 * A Sequence-type element that stores an indexer name and an array of string items beside its list
 * of child elements. Both default to null, and the list starts empty.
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
    public class ProtocolElementSequenceSet : ProtocolElement, IProtocolElementSequenceSet
    {
        public ProtocolElementSequenceSet(string SetIndexer = null, string[] SetItems = null, string InitStylerName = null, IParameters InitParameters = null)
            : base(ProtocolElementType.Sequence, InitStylerName, InitParameters)
        {
            // The list is created here so stylers and Preprocess can iterate it without a null
            // check.
            Elements = new List<IProtocolElement>();
            Indexer = SetIndexer;
            // The caller's array reference is stored, not copied, so later changes to that array
            // show through Items.
            Items = SetItems;
        }

        #region IProtocolElementSequenceSet Members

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
        public string[] Items
        {
            get;
            set;
        }

        #endregion
    }
}
