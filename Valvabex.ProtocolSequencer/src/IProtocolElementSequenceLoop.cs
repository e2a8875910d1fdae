/*
 * A sequence that repeats its body a set number of Iterations.
 */
namespace Valvabex.Protocols.Sequencer
{
	public interface IProtocolElementSequenceLoop : IProtocolElementSequence
	{
	    int Iterations { get; set; }
	}
}
