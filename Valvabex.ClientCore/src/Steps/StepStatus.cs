using Valvabex.Generics;
using System;

namespace Valvabex.ClientCore
{
  /// <summary>
  /// Step status sent as a JSON event message from the running sequence
  /// </summary>
  public class StepStatus
  {
    /// <summary>
    /// Status text (e.g. "BeginStep")
    /// </summary>
    public String Status { get; set; }
    /// <summary>
    /// ID of the step
    /// </summary>
    public Guid DataStepID { get; set; }
    /// <summary>
    /// Name of the step
    /// </summary>
    public String Name { get; set; }

    /// <summary>
    /// JSON text of this status
    /// </summary>
    public String ToJSON()
    {
      return Serialization.ToJSON(this);
    }
  }
}
