using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
	[DataContract(Namespace="")]
	[Flags]
	public enum EventType
	{
		/// <summary>
		/// Default combines Status, Progress, Message, Data, Exception, RPC, RPCReply and System,
		/// leaving out Debug.
		/// </summary>
		[EnumMember]Default			= 0x00000131F,

		
		[EnumMember]Status					= 0x000000001,
		[EnumMember]Progress				= 0x000000002,
		[EnumMember]Message					= 0x000000004,
		[EnumMember]Data					= 0x000000008,
		[EnumMember]Exception				= 0x000000010,
		[EnumMember]RPC						= 0x00000100,
		[EnumMember]RPCReply				= 0x00000200,
		[EnumMember]System					= 0x000001000,
		[EnumMember]Debug					= 0x000002000,
		/// <summary>
		/// Internal is System and Debug together rather than a bit of its own.
		/// </summary>
		[EnumMember]Internal				= 0x000003000,
		/// <summary>
		/// All is Default plus Debug.
		/// </summary>
		[EnumMember]All						= 0x00000331F,
		/// <summary>
		/// Profile events (instrument proxy updates) are kept from clients; the idle task delta,
		/// a disconnection and an application halt or release are relayed under their own bits.
		/// </summary>
		[EnumMember]Profile					= 0x000004000,
		[EnumMember]ProfileTaskDelta		= 0x000008000,
		[EnumMember]Disconnected			= 0x000010000,
		[EnumMember]APPLICATION				= 0x000020000,

		/// <summary>
		/// Other names callers give the same events; they share the value of the name they stand
		/// for and carry no EnumMember, so they serialize under that name.
		/// </summary>
		ProtocolEngineNotification	= Status,
		ProtocolFinalized			= Status,
		Script						= Status,
		Task						= Status,
		ProtocolState				= Status,
		DataAcquisitionInfo			= Data,
		Audit						= Data,
		ExceptionThrown				= Exception,
		CommandResult				= RPCReply,
		/// <summary>
		/// The events a protocol run reports to its runner: status, progress, message and data.
		/// </summary>
		RunScriptStatus				= Status | Progress | Message | Data,
	}

	/// <summary>
	/// Type carries the event flag, Payload the event itself.
	/// </summary>
	public delegate void EventHandler(Object Sender, EventType Type, Event Payload);
}
