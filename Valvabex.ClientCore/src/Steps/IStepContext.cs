namespace Valvabex.ClientCore
{
  /// <summary>
  /// The context handed to every step while a step tree generates its sequence elements
  /// </summary>
  public interface IStepContext
  {
  }
}
