/*
 * Routes incoming events by type to overridable hooks, each of which does nothing until a subclass
 * overrides it. EventHandler picks a private Process method for each event type. Each of those
 * methods checks the payload's source and content type and silently drops events that do not
 * match, so subclasses see only typed payloads. Event types outside the five handled cases are
 * ignored.
 */
using System;
using System.Linq;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Generics.Attributes;

namespace Valvabex.Generics.Business.Events
{
  public class EventSubParser : EventSub
  {
    protected virtual void ProtocolFinalized(Guid taskID)
    {
      //For Reimplement
    }

    protected virtual void ProtocolMessage(string message)
    {
      //For Reimplement
    }

    protected virtual void ProtocolStatus(WorkflowStatus status)
    {
      //For Reimplement
    }

    protected virtual void ProtocolPaused(string[] messages)
    {
      //For Reimplement
    }

    protected virtual void ProtocolProgress(Valvabex.Generics.TimeStampedProgress progress)
    {
      //For Reimplement
    }

    protected virtual void ProtocolData(DataEventArgs data)
    {
      //For Reimplement
    }

    protected virtual void ProtocolData(TimeStampedParameters data)
    {
      //For Reimplement
    }

    protected virtual void ProtocolException(TimeStampedException exc)
    {
      //For Reimplement
    }

    protected override void EventHandler(object Sender, EventType type, Event payload)
    {
      switch (type)
      {
        case EventType.Status:
          this.ProcessStatus(payload);
          return;

        case EventType.Progress:
          this.ProcessProgress(payload);
          return;

        case EventType.Message:
          this.ProcessMessage(payload);
          return;

        case EventType.Data:
          this.ProcessData(payload);
          return;

        case EventType.Exception:
          this.ProcessException(payload);
          return;
      }
    }

    /// <summary>
    /// A finalized status is reported first, with its task ID. Every status then goes to
    /// ProtocolStatus. Only status events from WorkflowControl that carry parameters continue on to
    /// ProtocolPaused.
    /// </summary>
    private void ProcessStatus(Event payload)
    {
      var timeStampedObject = payload.Content;

      if (payload.Status == WorkflowStatus.Finalized)
      {
        // Here the content is cast directly rather than tested, so a finalized status whose
        // content is not TimeStampedParameters throws InvalidCastException.
        Guid finalizedTaskID = ((TimeStampedParameters)timeStampedObject).Parameters["TaskID"].AsValueTypeOf<Guid>();
        this.ProtocolFinalized(finalizedTaskID);
      }

      this.ProtocolStatus(payload.Status);

      bool isWorkflowControl = (payload.Source == "WorkflowControl");

      if (!isWorkflowControl)
      {
        return;
      }

      var paramInfo = timeStampedObject as TimeStampedParameters;

      if (paramInfo == null)
      {
        return;
      }

      // Only the first parameter is read, and its value is taken as the array of pause messages.
      var paramValue = paramInfo.Parameters.FirstOrDefault();
      var messages = paramValue.Value.AsTypeOf<string[]>();

      this.ProtocolPaused(messages);
    }

    private void ProcessProgress(Event payload)
    {
      TimeStampedProgress progress = payload.Content as TimeStampedProgress;

      if (progress == null)
      {
        return;
      }

      this.ProtocolProgress(progress);
    }

    /// <summary>
    /// Messages are passed on only when they come from ScriptEvents and carry a TimeStampedMessage.
    /// </summary>
    private void ProcessMessage(Event payload)
    {
      bool isScriptMessage = (payload.Source == "ScriptEvents");

      if (!isScriptMessage)
      {
        return;
      }

      TimeStampedMessage message = payload.Content as TimeStampedMessage;

      if (message == null)
      {
        return;
      }

      this.ProtocolMessage(message.Message);
    }

    /// <summary>
    /// Data from any source other than ScriptEvents reaches only the TimeStampedParameters
    /// overload. ScriptEvents data must be a DataEventArgs to reach the other overload.
    /// </summary>
    private void ProcessData(Event payload)
    {
      bool isScriptEvent = (payload.Source == "ScriptEvents");

      if (!isScriptEvent)
      {
        if (payload.Content is TimeStampedParameters)
        {
          this.ProtocolData(payload.Content as TimeStampedParameters);
        }

        return;
      }

      var dataEvent = payload.Content as DataEventArgs;

      if (dataEvent == null)
      {
        return;
      }

      this.ProtocolData(dataEvent);
    }

    private void ProcessException(Event payload)
    {
      TimeStampedException timeStampedException = payload.Content as TimeStampedException;

      if (timeStampedException == null)
      {
        return;
      }

      this.ProtocolException(timeStampedException);
    }
  }
}
