using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
    /// <summary>
    /// Styles a whole element tree through the registry attached to it.
    /// </summary>
    public interface IProtocolStylerEngine : IProtocolElementStyler
    {
        void Style(IProtocolElement ToStyle, ref StyledProtocol TargetProtocol);
        void Restyle(ref StyledProtocol SourceProtocol);
    }
}
