/*
 * A sequence that repeats its body while its Conditional element holds.
 */
namespace Valvabex.Protocols.Sequencer
{
    public interface IProtocolElementSequenceWhileLoop : IProtocolElementSequence
    {
        IProtocolElement Conditional { get; set; }
    }
}
