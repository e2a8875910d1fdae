using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
    [DataContract]
    public class LiveMetrics : IInitializable
    {
        public LiveMetrics()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Initialize all objects here
            if (Baseline == null) Baseline = new ProfiledMetrics();
            // Initialize resets the existing objects rather than replacing them, so handlers
            // already bound to Baseline.Copy or InProgress.Copy stay attached to the same
            // instances.
            Baseline.Initialize();
            if (InProgress == null) InProgress = new ProfiledMetrics();
            InProgress.Initialize();
        }

        public void Register(IProfiler ActiveProfiler)
        {
            // Check if the profiler is exclusive? 
            // If so, assume this new profiler will update the 'baseline'
            if (ActiveProfiler.IsExclusive)
            {
                Baseline.Initialize();
                // The handler is bound to this Baseline instance; assigning a new Baseline later
                // leaves the profiler copying into the old one.
                ActiveProfiler.OnMetricsChange += Baseline.Copy;
                return;
            }

            // Otherwise, assume it will update the current 'InProgress' metrics
            InProgress.Initialize();
            // Every non-exclusive profiler copies into the same InProgress object, so with several
            // registered the last change wins.
            ActiveProfiler.OnMetricsChange += InProgress.Copy;
        }

        public void Unregister(IProfiler ActiveProfiler)
        {
             // Check if the profiler is exclusive? 
             // Unregister similar to Register method above
            if (ActiveProfiler.IsExclusive)
            {
                // Removal only finds the handler if Baseline is still the instance it was bound to
                // at Register.
                ActiveProfiler.OnMetricsChange -= Baseline.Copy;
                return;
            }

            ActiveProfiler.OnMetricsChange -= InProgress.Copy;
        }

        /// <summary>
        /// Copies the collected InProgress figures over the Baseline instance, so its handlers stay
        /// bound.
        /// </summary>
        public void SetAsBaseline()
        {
            // Typically called when the exclusive profiler finishes its metrics collection
            Baseline.Copy(InProgress);
        }

        [DataMember]
        public ProfiledMetrics Baseline { get; set; }
        [DataMember]
        public ProfiledMetrics InProgress { get; set; }
    }
}
