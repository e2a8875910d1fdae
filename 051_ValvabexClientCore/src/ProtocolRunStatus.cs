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
    Aborted
  }
}
