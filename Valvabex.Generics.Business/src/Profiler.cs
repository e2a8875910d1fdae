/*
 * Counts operations per operation type and keeps running totals of steps and time in one shared
 * metrics object. Each Increment updates both under a lock, then passes that same object to the
 * OnMetricsChange subscribers, so they see live totals rather than a copy. Initialize resets
 * everything and then records one System step.
 */
using System;
using System.Collections.Generic;

namespace Valvabex.Generics.Business
{
    public class Profiler : IProfiler, IInitializable
    {
        public event MetricsHandler OnMetricsChange;

        public Profiler()
        {
            Initialize();
        }

        public void Increment(ProfilerOperationType Type, int Steps = 1, TimeSpan? RunningTime = default(TimeSpan?))
        {
            lock (Accumulators)
            {
                // Initialize seeds every enum value with zero, so this key is always present; the
                // overall StepCount changes by the same Steps amount.
                Accumulators[Type] += Steps;
                m_Metrics.StepCount += Steps;
                // With no time given, MinimalStepTime is added once per call, whatever Steps is.
                m_Metrics.RunningTime += RunningTime == null ? ProfiledMetrics.MinimalStepTime : RunningTime.Value;
                if (OnMetricsChange != null)
                {
                    // Subscribers run while the lock is still held.
                    OnMetricsChange(Metrics);
                }
            }
        }

        public void Increment(ProfilerOperationType Type, ProfiledMetrics ToAdd)
        {
            this.Increment(Type, ToAdd.StepCount, ToAdd.RunningTime);
        }

        public virtual int this[ProfilerOperationType Type]
        {
            get { return Accumulators[Type]; }
        }

        public ProfiledMetrics Metrics
        {
            get { return m_Metrics; }
        }

        protected Dictionary<ProfilerOperationType, int> Accumulators = new Dictionary<ProfilerOperationType, int>();

        protected ProfiledMetrics m_Metrics = new ProfiledMetrics();        

        public virtual void Initialize()
        {
            m_Metrics.Initialize();
            // Initialize operation counters
            Accumulators.Clear();
            foreach (ProfilerOperationType op in Enum.GetValues(typeof(ProfilerOperationType)))
            {   
                Accumulators.Add(op, 0);
            }
            // A freshly initialized profiler therefore reports a StepCount of 1 and a System count
            // of 1, not zero.
            this.Increment(ProfilerOperationType.System);
        }

        public ProfilerMode Mode { get; set; }
        public bool IsExclusive
        {
            get
            {
                return Mode == ProfilerMode.Exclusive;
            }
        }
    }
}
