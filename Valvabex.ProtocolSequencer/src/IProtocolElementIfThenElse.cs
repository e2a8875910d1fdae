/*
 * Shape of an if/then/else element: a settable condition plus Then and Else child lists.
 */
using System.Collections.Generic;

namespace Valvabex.Protocols.Sequencer
{
	public interface IProtocolElementIfThenElse
	{
	    IProtocolElement Conditional { get; set; }
		List<IProtocolElement> Then { get; }
		List<IProtocolElement> Else { get; }
	}
}
