/*
 * A protocol that keeps its source element tree, its source step bytes and its styled parameters
 * as data members.
 */
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
	public interface IStyledProtocol : IProtocol, IIdentifiableName, INameableForDisplay, ICodeContainer
	{
		[DataMember] ProtocolElement SourceElement { get; set; }
        [DataMember] byte[] SourceSteps { get; set; }
        [DataMember] StyledProtocolParameters Parameters { get; set; }
	}
}
