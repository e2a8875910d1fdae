/*
 * A sequence that walks a named runtime variable through Indexer.
 */
namespace Valvabex.Protocols.Sequencer
{
	public interface IProtocolElementSequenceVariable : IProtocolElementSequence
	{
	    string Indexer { get; set; }
	    string VariableName { get; set; }
	}
}
