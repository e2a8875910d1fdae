namespace Valvabex.Generics.Business.Events
{
  /// <summary>
  /// Event types a protocol run reports and EventSubParser sorts into its Protocol handlers.
  /// </summary>
  public static class ProtocolEvents
  {
    public const EventType Execution = EventType.Status | EventType.Progress | EventType.Message | EventType.Data | EventType.Exception;
  }
}
