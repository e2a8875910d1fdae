using System;

namespace Valvabex.ClientCore.Steps
{
  /// <summary>
  /// The data a step carries from the editor into the sequence and back (see Step)
  /// </summary>
  public interface IDataAware
  {
    /// <summary>
    /// unique step id
    /// </summary>
    Guid DataStepID { get; set; }
    /// <summary>
    /// step name
    /// </summary>
    String Name { get; set; }
    /// <summary>
    /// Associated metadata
    /// </summary>
    String Metadata { get; set; }
    /// <summary>
    /// Annotation
    /// </summary>
    String Annotation { get; set; }
    /// <summary>
    /// Editor UI state
    /// </summary>
    Boolean IsExpanded { get; set; }
  }
}
