using System.Runtime.Serialization;

namespace Valvabex.ClientCore
{
  /// <summary>
  /// Base of the steps that move the instrument; each motion step generates its own elements
  /// </summary>
  [DataContract(Namespace="")]
  public abstract class MotionStep : Step
  {
  }
}
