/*
 * Declares six comparison operators and an element that carries one of them; the two operands are
 * stored in the element's parameters under the Op1 and Op2 keys.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Protocols.Sequencer
{
	[Serializable, DataContract]
	public enum ProtocolElementComparison
	{
		[EnumMember] GreaterThan = 0x01,
		[EnumMember] LessThan = 0x02,
		[EnumMember] EqualTo = 0x03,
		[EnumMember] NotEqualTo = 0x04,
		[EnumMember] GreaterThanOrEqualTo = 0x05,
		[EnumMember] LessThanOrEqualTo = 0x06
	}
	public interface IProtocolElementConditional : IProtocolElement
	{
	    ProtocolElementComparison ComparisonType { get; }
	}
}
