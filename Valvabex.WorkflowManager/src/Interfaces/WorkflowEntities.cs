/*
 * Data-contract flag enums with an empty namespace record node state, protocol options and segment
 * abort rules; a delegate and event-type enum describe workflow notifications.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager.Interfaces
{
    [DataContract(Namespace="")]
    [Flags]
    public enum WorkflowNodeAttributes : int
    {
        [EnumMember]
        IsPending = 0,
        [EnumMember]
        IsExecuting = 1,
        [EnumMember]
        IsError = 2,
        [EnumMember]
        IsPausing = 4,
        [EnumMember]
        IsPaused = 8,
        /// <summary>
        /// Completion has its own bit; the combined values below are IsComplete OR'd with IsError
        /// (4098) or IsPaused (4104).
        /// </summary>
        [EnumMember]
        IsComplete = 4096,
        [EnumMember]
        IsCompleteWithError = 4096 + 2,
        [EnumMember]
        IsCompleteWithPause = 4096 + 8,
        /// <summary>
        /// IsReadOnly's 65536 bit lies clear of the state bits, so it combines with any of them.
        /// </summary>
        [EnumMember]
        IsReadOnly = 65536
    }

    [DataContract(Namespace="")]
    [Flags]
    public enum WorkflowProtocolAttributes
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        AutoPause = 1,
        [EnumMember]
        AutoStore = 16,
        [EnumMember]
        AutoExport = 32,
        [EnumMember]
        AsyncPostExecute =  4096,
        [EnumMember]
        ConsumeExceptions = 8192
    }

    [DataContract(Namespace="")]
    [Flags]
    public enum WorkflowSegmentAttributes : int
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        AbortWorkflowOnFailure = 256,
        [EnumMember]
        AbortWorkflowOnTimeout = 512,
        /// <summary>
        /// Critical equals 256 + 512 = 768, setting both abort flags at once.
        /// </summary>
        [EnumMember]
        Critical = AbortWorkflowOnFailure + AbortWorkflowOnTimeout
    }

    /// <summary>
    /// Data defaults to null when the caller omits it.
    /// </summary>
    public delegate void WorkflowEvent(IWorkflowNode Source, ITimeStamped Request, Object Data = default(Object));
    
    public enum WorkflowEventType
    {
        Execute,
        Progress,
        Error,
        Timeout,
        Processed,
        Complete
    }
}
