/*
 * A registry of stylers that is itself a styler and a parameter dictionary, and that exposes a
 * protocol type and an engine.
 */
using System.Collections.Generic;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
    public interface IProtocolStylerRegistry : IParameters, IDictionary<string, IParameter>, IValidate, IIdentifiableName, IProtocolElementStyler
    {
        ProtocolType Type { get; }
        IProtocolStylerEngine Engine { get; }
    }
}
