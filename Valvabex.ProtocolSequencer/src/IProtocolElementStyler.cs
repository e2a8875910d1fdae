/*
 * Declares the styler flags, where Default equals AutoTrace, and the styler contract: turn one
 * element into text, with access to its registry.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
    [Flags]
    public enum ProtocolElementStylerAttributes
    {
        None = 0,
        AutoTrace = 1,
        Default = AutoTrace
    }
    public interface IProtocolElementStyler : IProtocolElementStylerID, INameableForDisplay
    {
        ProtocolElementStylerAttributes Attributes { get; set; }
        string Style(IProtocolElement ToStyle);
        ProtocolStylerRegistry Registry { get; }
    }
}
