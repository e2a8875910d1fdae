/*
 * Publishes workflow progress events at a fixed interval from a background thread started in the
 * constructor. Start activates publishing, Stop ends the loop permanently, and Clear returns the
 * monitor to idle. These methods and RecordProfiled change shared fields under a lock on the
 * instance. Published content comes from profiled progress when a workflow has been recorded, and
 * otherwise from the last progress event received.
 */
using System;
using System.Threading;

namespace Valvabex.Generics.Business
{
  public class WorkflowProgressMonitor : EventSub
  {
    protected ITimeStamped ManualProgressEvent
    {
      get
      {
        if (m_ManualProgressEvent != null)
        {
          return m_ManualProgressEvent;
        }

        return new WorkflowProgress().AsTimeStampedProgress;
      }
    }

    private IEventPubHub m_EventPublisher;
    private TimeSpan m_Interval;
    private volatile IProfiler m_Profiler;
    private IWorkflowControl m_Workflow;
    private WorkflowProgress m_Progress;
    private ITimeStamped m_ManualProgressEvent;
    private volatile bool m_IsActive = false;
    private bool m_IsStopped = false;
    private int m_LastActiveProgress = 0;
    private TimeSpan m_LastActiveEndingIn = TimeSpan.MaxValue;

    public ITimeStamped ProgressEvent
    {
      get
      {
        // Copied to a local, so the null check and the later use read the same reference even if
        // Clear nulls the field in between.
        WorkflowProgress Progress = m_Progress;
        if (m_Workflow != null && Progress != null)
        {
          return Progress.AsTimeStampedProgress;
        }
        else
        {
          return ManualProgressEvent;
        }
      }
    }

    public WorkflowProgressMonitor(IEventPubHub EventPublisher, TimeSpan Interval, IProfiler Profiler)
    {
      m_EventPublisher = Validations.NotNull(EventPublisher, "EventPublisher");
      m_EventPublisher.Subscribe(EventType.Progress, this);
      m_Profiler = Validations.NotNull(Profiler, "Profiler");
      m_Interval = Interval;

      // The thread loops until Stop sets m_IsStopped; as a background thread, it does not keep the
      // process alive.
      Thread MonitorThread = new Thread((object o) => { Execute(o); });
      MonitorThread.Name = "WorkflowProgressMonitor " + MonitorThread.ManagedThreadId;
      MonitorThread.IsBackground = true;
      MonitorThread.Start(Profiler);
    }

    protected override void EventHandler(object Sender, EventType Type, Event Payload)
    {
      if (Type == EventType.Progress && Payload.Content is TimeStampedProgress)
      {
        m_ManualProgressEvent = Payload.Content;
      }
    }

    public void RecordProfiled(IWorkflowControl Workflow, ProfiledMetrics BaseMetrics)
    {
      lock (this)
      {
        m_Workflow = Workflow;
        m_Progress = new WorkflowProgress(BaseMetrics);
        // Recording resets the active flag, so Start must be called again before progress is
        // published.
        m_IsActive = false;
      }
    }

    public void Start()
    {
      lock (this)
      {
        // Once Stop has run, Start throws, so a stopped monitor cannot be reused.
        Validations.IsTrue(!m_IsStopped, "Monitor cannot be restarted");

        if (m_Progress == null)
        {
          m_Progress = new WorkflowProgress();
        }

        m_Progress.Register(m_Profiler);
        m_Profiler.Initialize();

        m_IsActive = true;
      }
    }

    public void Stop(bool Complete = true)
    {
      lock (this)
      {
        m_IsActive = false;
        m_IsStopped = true;

        // A completed stop freezes the reported values at 100 percent and zero remaining time, and
        // the getters return these once the monitor is inactive.
        if (Complete)
        {
          m_LastActiveEndingIn = TimeSpan.FromDays(0);
          m_LastActiveProgress = 100;
        }

        if (m_Progress != null)
        {
          m_Progress.Unregister(m_Profiler);
        }
      }
    }

    public void Clear()
    {
      lock (this)
      {
        m_IsActive = false;
        m_Profiler.Initialize();

        m_Progress = null;
        m_Workflow = null;
      }
    }

    protected virtual void Execute(object Profiler)
    {
      while (true)
      {
        if (m_IsStopped) { break; }

        if (m_IsActive)
        {
          m_EventPublisher.Publish(this, new Event(EventType.Progress, WorkflowStatus.InProgress, ProgressEvent));
        }

        Thread.Sleep(m_Interval);
      }
    }

    /// <summary>
    /// Picks the polling interval from baseline metrics: 1 second when there are no steps, 250 ms
    /// for under 30 seconds of running time, 500 ms for under 60 seconds, and 1 second otherwise.
    /// For example, a 45-second baseline gives 500 ms.
    /// </summary>
    public static TimeSpan GetOptimalInterval(ProfiledMetrics Baseline)
    {
      if (Baseline.StepCount == 0)
      {
        return TimeSpan.FromSeconds(1);
      }

      if (Baseline.RunningTime < TimeSpan.FromSeconds(30))
      {
        return TimeSpan.FromMilliseconds(250);
      }

      if (Baseline.RunningTime < TimeSpan.FromSeconds(60))
      {
        return TimeSpan.FromMilliseconds(500);
      }

      return TimeSpan.FromSeconds(1);
    }

    public virtual int PercentageComplete
    {
      get
      {
        if (m_IsActive)
        {
          // While active, the latest value is cached, so after Stop or Clear the last value seen
          // is returned.
          m_LastActiveProgress = (ProgressEvent as TimeStampedProgress).PercentageComplete;
        }

        return m_LastActiveProgress;
      }
    }

    public virtual TimeSpan EndingIn
    {
      get
      {
        if (m_IsActive)
        {
          m_LastActiveEndingIn = (ProgressEvent as TimeStampedProgress).EndingIn;
        }

        return m_LastActiveEndingIn;
      }
    }
  }
}
