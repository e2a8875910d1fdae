/*
 * Declares the AND, OR and NOT operations and an element that combines child elements with one of
 * them; the factory only accepts logic or comparison children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Protocols.Sequencer
{
	[Serializable, DataContract]
	public enum ProtocolElementBooleanOperation
	{
		[EnumMember] And = 0x01,
		[EnumMember] Or = 0x02,
		[EnumMember] Not = 0x03
	}
	public interface IProtocolElementBooleanLogic : IProtocolElement
	{
		List<IProtocolElement> Elements { get; }
        ProtocolElementBooleanOperation LogicType { get; }
	}
}
