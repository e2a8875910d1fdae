/*
 * Tracks a run's progress against baseline metrics. Baseline holds the expected totals, InProgress
 * collects the current run, and the reset timestamp marks when the run started. The progress
 * snapshot combines both step counts with time-based estimates of the percentage done and the time
 * remaining.
 */
using System;

namespace Valvabex.Generics.Business
{
    public class WorkflowProgress : LiveMetrics
    {
        public WorkflowProgress(ProfiledMetrics BaseMetrics = null) : base()
        {
            this.Initialize();            
            if (BaseMetrics != null)
            {
                this.Baseline.Copy(BaseMetrics);
            }
            this.Reset();
        }

        protected virtual int PercentageComplete
        {
            get 
            {
                if (Baseline.StepCount == 0) return 0;
                try
                {
                    // Elapsed time over baseline time: 30 s of 120 s gives 25, and the value
                    // passes 100 once the run overruns. A baseline under one second truncates to
                    // zero, the division throws, and the catch falls back to steps, so 3 of 12
                    // steps gives 25.
                    return (int)((long)(100 * (DateTime.Now - m_ResetDateTime).TotalSeconds) / (long)Baseline.RunningTime.TotalSeconds);
                }
                catch
                {
                    return (int)System.Math.Round((double)((InProgress.StepCount * 100) / Baseline.StepCount));
                }
            }
        }

        protected virtual TimeSpan EndingIn
        {
            get 
            {
                var elapsed = (DateTime.Now - m_ResetDateTime);
                // The remaining time is held at zero once elapsed time exceeds the baseline.
                return elapsed > Baseline.RunningTime ? TimeSpan.FromSeconds(0) : Baseline.RunningTime.Subtract(elapsed);
            }
        }

        public virtual void Reset()
        {
            m_ResetDateTime = DateTime.Now;
            InProgress.Initialize();
        }

        public ITimeStamped AsTimeStampedProgress
        {
            get
            {
                return new TimeStampedProgress(Baseline.StepCount, InProgress.StepCount)
                {
                    EndingIn = EndingIn,
                    StartedAt = m_ResetDateTime,
                    PercentageComplete = PercentageComplete
                };
            }
        }

        private DateTime m_ResetDateTime;
    }
}
