using System.Collections;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  /// <summary>
  /// Message for a specific instance of Command or Query
  /// </summary>
  /// <typeparam name="TCommandStructure">Instance type this command/query message represents</typeparam>
  public abstract class Message<TCommandStructure>
    where TCommandStructure : ICommandStructure
  {
    protected string Buffer = string.Empty;

    /// <summary>
    /// WriteObject is virtual and runs here, so a derived override executes before the derived
    /// constructor body and must not rely on fields that body sets.
    /// </summary>
    protected Message(TCommandStructure instance, IList parameters)
    {
        WriteObject(instance, parameters);
    }

    /// <summary>
    /// Writes the command(s) that comprise this message.
    /// </summary>
    /// <param name="instance">Instance data from which object name also can be extracted</param>
    /// <param name="parameters">Optional parameters</param>
    protected abstract void WriteObject(TCommandStructure instance, IList parameters);

    /// <summary>
    /// Converts the command(s) that comprise this message into a ASCII string.
    /// </summary>
    /// <returns>Converted command(s) to ASCII</returns>
    public override string ToString()
    {
        return this.Buffer;
    }

    /// <summary>
    /// Gets the name of the object from MessageName attribute. If missing uses type name.
    /// </summary>
    /// <param name="instance">Instance from which extract type information or attribute information</param>
    /// <returns>Object name</returns>
    protected virtual string GetObjectName(TCommandStructure instance)
    {
      // The MessageName attribute takes precedence; the runtime type name is used only when the
      // attribute is absent.
      return MessageNameAttribute.GetObjectName(instance.GetType());
    }

  }

  /// <summary>
  /// Message, representing a sequence of commands, for a specific instance of command structure.
  /// </summary>
  /// <typeparam name="TCommandStructure">Instance type this command message represents</typeparam>
  public partial class MessageCommand<TCommandStructure>
    : Message<TCommandStructure>
    where TCommandStructure : ICommandStructure
  {
    public MessageCommand(TCommandStructure instance, IList parameters)
      : base(instance, parameters)
    { }

  }  

  /// <summary>
  /// Message, representing a sequence of queries, for a specific instance of command structure.
  /// </summary>
  /// <typeparam name="TCommandStructure">Instance type this query message represents</typeparam>
  public partial class MessageQuery<TCommandStructure>
    : Message<TCommandStructure>
    where TCommandStructure : ICommandStructure
  {
    public MessageQuery(TCommandStructure instance, IList parameters)
      : base(instance, parameters)
    { }

  }  
}
