/*
 * Declares the six element kinds with fixed data-contract values, and the shape every protocol
 * element shares: parameters, kind, styler name and a nesting depth, which ForLoopStyler uses to
 * name loop variables.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
	[Serializable, DataContract(Namespace="")]
	public enum ProtocolElementType
	{
		[EnumMember] Comment = 0x00,
		[EnumMember] Execute = 0x01,
		[EnumMember] Workflow = 0x02,
		[EnumMember] Event = 0x03,
		[EnumMember] Sequence = 0x04,
		[EnumMember] Logic = 0x05
	}
	public interface IProtocolElement : IIdentifiableName, IValidate
	{
		IParameters Parameters { get; }
		ProtocolElementType Type { get; }
		string StylerName { get; }
		int Depth { get; }
	}
}
