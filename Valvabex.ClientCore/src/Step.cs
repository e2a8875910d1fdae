using Valvabex.Generics;
using Valvabex.Protocols.Sequencer;
using System;
using System.Runtime.Serialization;

namespace Valvabex.ClientCore
{
  /// <summary>
  /// An empty namespace keeps contract names unqualified, and the KnownType entries let the
  /// serializer handle these subclasses where a Step is declared.
  /// </summary>
  [DataContract(Namespace="")]
  [KnownType(typeof(ContainerStep))]
  [KnownType(typeof(MotionStep))]
  public abstract class Step : Steps.IDataAware
  {
    /// <summary>
    /// Every step created in code gets a new, distinct ID.
    /// </summary>
    protected Step()
    {
      DataStepID = Guid.NewGuid();
    }

    /// <summary>
    /// DataContractSerializer does not run constructors, so a stream without DataStepID leaves it
    /// at Guid.Empty until this hook runs.
    /// </summary>
    [OnDeserialized]
    private void Deserialized(StreamingContext ctx)
    {
      // if this is missing due to an earlier version just assign a new one
      if (DataStepID == Guid.Empty)
        DataStepID = Guid.NewGuid();
    }

    #region Steps.IDataAware
    /// <summary>
    /// unique step id
    /// </summary>
    [DataMember]
    public Guid DataStepID { get; set; }
    /// <summary>
    /// step name
    /// </summary>
    [DataMember]
    public String Name { get; set; }
    /// <summary>
    /// Associated metadata
    /// </summary>
    [DataMember]
    public String Metadata { get; set; }
    /// <summary>
    /// Annotation
    /// </summary>
    [DataMember]
    public String Annotation { get; set; }
    /// <summary>
    /// Editor UI state
    /// </summary>
    [DataMember]
    public Boolean IsExpanded { get; set; }
    #endregion

    /// <summary>
    /// Assembles the sequence elements into a sequence
    /// </summary>
    /// <param name="sequence"></param>
    /// <param name="context"></param>
    public abstract void GenerateElements(IProtocolElementSequence sequence, IStepContext context);

    /// <summary>
    /// Simple helper to call within the derived class GenerateElements overrides
    /// </summary>
    /// <param name="sequence"></param>
    protected void GenerateBeginElement(IProtocolElementSequence sequence)
    {
      // Derived steps call this to put a BeginStep event carrying the step's ID and name as JSON
      // into the sequence.
      IProtocolElement element = ProtocolElementFactory.Events.CreateEventMessage(new StepStatus
      {
        Status = "BeginStep",
        DataStepID = DataStepID,
        Name = Name
      }.ToJSON());
      sequence.Elements.Add(element);
    }
  }
}
