using System;
using System.Timers;
using Valvabex.Generics;
using Valvabex.Protocols;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Turns a protocol's estimated run time into a once-per-second countdown and percentage,
    /// driven by the runner's start and end events.
    /// </summary>
    internal class ProtocolMonitorProgress
    {
        /// <summary>
        /// A public delegate field, not an event, so it is read once into RaiseEvent's null check
        /// and call.
        /// </summary>
        internal EventHandler<ProtocolMonitorProgressEventArgs> ProgressChanged;

        private readonly TimeSpan m_timeEstimated;
        private TimeSpan m_timeRemaining;
        private readonly Timer m_timer;

        internal ProtocolMonitorProgress(ProtocolRunner runner, Protocol protocol)
        {
            // Validate
            Validations.NotNull(runner, "runner");
            // The estimate must be non-zero because it is the divisor in
            // CalculatePercentCompleted.
            Validations.NotNull(protocol, "protocol");

            // Extract values
            m_timeEstimated = protocol.MetaData.Execution.EstimatedTime;

            // Confirm values
            Validations.IsTrue(m_timeEstimated != TimeSpan.Zero, "Protocol missing estimated time value");


            // Setup and run timer tasks
            runner.RunStarted += RunnerOnRunStarted;
            // Both handlers stay attached for the runner's lifetime, so this object lives as long
            // as the runner.
            runner.RunEnded += RunnerOnRunEnded;

            // Run timer at 1 second intervals
            m_timer = new Timer(1000);

            // Stpe clock
            m_timer.Elapsed += (o, args) =>
            {
                // Subtract one second from the remaining
                m_timeRemaining -= TimeSpan.FromSeconds(1);
                // Clamps at zero so a run that outlasts its estimate stays at 100 percent rather
                // than going above it.
                m_timeRemaining = TimeSpan.FromTicks(Math.Max(TimeSpan.Zero.Ticks, m_timeRemaining.Ticks));
                RaiseEvent();
            };
        }

        #region Run State Change Support

        /// <summary>
        /// Forces remaining time to zero so the final event reports 100 percent even if the run
        /// ended early.
        /// </summary>
        private void RunnerOnRunEnded(object sender, RunEndedEventArgs runEndedEventArgs)
        {
            // Run has stopped stop time
            m_timer.Stop();

            // Since the run as stopped lets say there is 0 time left
            m_timeRemaining = TimeSpan.Zero;

            // Update observers
            RaiseEvent();
        }

        /// <summary>
        /// A restart resets the countdown to the full estimate, so each run begins at 0 percent.
        /// </summary>
        private void RunnerOnRunStarted(object sender, EventArgs eventArgs)
        {
            // Run has started star timer

            // Reset clock
            m_timeRemaining = m_timeEstimated;

            // Start clock
            m_timer.Start();

            // Update observers
            RaiseEvent();
        }

        #endregion Run State Change Support

        private int CalculatePercentCompleted()
        {
            // Example: 600 s estimated, 150 s remaining gives (1 - 0.25) * 100 = 75; the clamp
            // keeps the result within 0 to 100.
            return (int)Math.Round((1 - ((double) m_timeRemaining.Ticks / (double) m_timeEstimated.Ticks)) * 100, 0);
        }

        /// <summary>
        /// Raise the <see cref="ProtocolMonitorProgress"/> event
        /// </summary>
        private void RaiseEvent()
        {
            // Timer ticks arrive on a thread-pool thread, so handlers must marshal to a UI thread
            // themselves.
            if (ProgressChanged != null)
            {
                var e = new ProtocolMonitorProgressEventArgs
                {
                    Progress = CalculatePercentCompleted(),
                    TimeRemaining = m_timeRemaining
                };

                ProgressChanged(this, e);
            }
        }
    }

    internal class ProtocolMonitorProgressEventArgs : EventArgs
    {
        internal int Progress { get; set; }
        internal TimeSpan TimeRemaining { get; set; }
    }
}
