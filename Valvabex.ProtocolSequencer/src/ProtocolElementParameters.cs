/*
 * A ParameterList subclass that every ProtocolElement creates as its own parameter store,
 * serialized as a collection contract.
 */
#region Using Directives

using System;
using Valvabex.Generics;
using System.Runtime.Serialization;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    [CollectionDataContract,
     KnownType(typeof(ProtocolParameters)),
     KnownType(typeof(Protocol))]
    public class ProtocolElementParameters : ParameterList
    {
    }
}
