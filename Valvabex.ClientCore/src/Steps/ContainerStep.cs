using Valvabex.Protocols.Sequencer;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.ClientCore
{
  /// <summary>
  /// A step holding child steps; its elements are its begin event followed by its children's elements in order
  /// </summary>
  [DataContract(Namespace="")]
  public class ContainerStep : Step
  {
    /// <summary>
    /// Child steps
    /// </summary>
    [DataMember]
    public List<Step> Steps { get; set; } = new List<Step>();

    /// <summary>
    /// Appends a child step
    /// </summary>
    public void AddStep(Step step)
    {
      Steps.Add(step);
    }

    /// <summary>
    /// Removes a child step
    /// </summary>
    public void RemoveStep(Step step)
    {
      Steps.Remove(step);
    }

    /// <summary>
    /// Removes all child steps
    /// </summary>
    public void RemoveAll()
    {
      Steps.Clear();
    }

    public override void GenerateElements(IProtocolElementSequence sequence, IStepContext context)
    {
      GenerateBeginElement(sequence);
      foreach (var step in Steps)
        step.GenerateElements(sequence, context);
    }
  }
}
