/*
 * An element that holds an ordered list of child elements as its body.
 */
using System.Collections.Generic;

namespace Valvabex.Protocols.Sequencer
{
    public interface IProtocolElementSequence : IProtocolElement
    {
        List<IProtocolElement> Elements { get; }
    }
}
