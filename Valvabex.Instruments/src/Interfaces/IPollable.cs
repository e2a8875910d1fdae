using System;

using Valvabex.Generics;

namespace Valvabex.Instruments.Interfaces
{
    /// <summary>
    /// Descriptive interface specifying the mandatory functionality of any object that requires polling (Monitor) functionality
    /// </summary>
    public interface IPollable
    {
        /// <summary>
        /// Processes polling for the mandatory duration since last poll occurence
        /// </summary>
        bool ProcessPollingWithIntervalSatisfied(ParameterList PolledParameters);

        /// <summary>
        /// Points to the exact time when the earliest pollable event occurs from it's last polled time
        /// </summary>
        TimeSpan NextPolling { get; }

        /// <summary>
        /// Performs the operations required for the pollable object and populates a parameter list. Observed not AFTER the polling interval
        /// </summary>
        void ProcessPolling(ParameterList PolledParameters);

        /// <summary>
        /// Defines the base time interval at which this component should be polled for information
        /// </summary>
        TimeSpan PollingInterval { get; }
    }
}
