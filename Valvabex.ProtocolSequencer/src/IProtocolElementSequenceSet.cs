/*
 * A sequence that walks literal Items, naming each one through Indexer.
 */
namespace Valvabex.Protocols.Sequencer
{
	public interface IProtocolElementSequenceSet : IProtocolElementSequence
	{
	    string Indexer { get; set; }
	    string[] Items { get; set; }
	}
}
