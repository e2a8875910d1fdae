using System.Runtime.Serialization;

namespace Valvabex.ClientCore
{
  /// <summary>
  /// Protocol runs status
  /// </summary>
  [DataContract]
  public enum ProtocolRunStatus
  {
    /// <summary>
    /// Completed
    /// </summary>
    [EnumMember]
    Completed,
    /// <summary>
    /// Aborted
    /// </summary>
    [EnumMember]
    Aborted,
    /// <summary>
    /// Names callers give Completed
    /// </summary>
    Complete = Completed,
    Success = Completed,
    Passed = Completed,
    RunOkay = Completed
  }
}
