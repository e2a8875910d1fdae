using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{					
	public interface IProcedure : IExecutable
	{
		ProcedureMethods Methods { get; }
	}

	public interface IWorkflowControl : IFlowControlMessages, IFlowControl, IFlowControlRPC, IExecutable
	{
		/// <summary>
		/// With no argument the wait is int.MaxValue milliseconds.
		/// </summary>
		void PauseRequest(int MSec = int.MaxValue);
		void Reset();
		void AssertAbort();
		event FlowControlHandler OnAbort;				
		System.Exception AbortSource { get; set;  }
		IProfiler Profiler { get; }
		WorkflowStatus Status { get; }
	}

	/// <summary>
	/// Values are numbered by declaration order, so inserting a member shifts the numbers of the
	/// ones after it.
	/// </summary>
	[DataContract(Namespace="")]
	public enum WorkflowStatus
	{
		[EnumMember]Setup,
		[EnumMember]Start,
		[EnumMember]InProgress,
		[EnumMember]Faulted,
		[EnumMember]Pause,
		[EnumMember]Resume,
		[EnumMember]Abort,
		[EnumMember]Finish,
		[EnumMember]Finalized,

		/// <summary>
		/// Other names callers give these statuses; they share the value of the status they stand
		/// for and carry no EnumMember, so they serialize under that name.
		/// </summary>
		Started					= Start,
		Running					= InProgress,
		Failure					= Faulted,
		HALTED					= Faulted,
		Complete				= Finish,
		Completed				= Finalized,
		RELEASED				= Finalized,
	}
}
