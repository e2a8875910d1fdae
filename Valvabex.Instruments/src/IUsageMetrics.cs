using System;
using Valvabex.Generics;
namespace Valvabex.Instruments
{
    /// <summary>
    /// A general purpose usage metric that can be used from
    /// any component to create operational metrics to
    /// help sustainment services.
    /// </summary>
    public interface IUsageMetrics: IComponent, IInitializable
    {
        /// <summary>
        /// Get the count of utilizations for a giving component
        /// </summary>
        UInt32 UtilizationCount { get; }
    }

    /// <summary>
    /// A general purpose usage time tracker that can be used from
    /// any component to create operational metrics against time
    /// to help sustainment services.
    /// </summary>
    public interface IUsageTimeMetrics: IUsageMetrics
    {
        /// <summary>
        /// The total time of utilization of the component
        /// </summary>
        TimeSpan UtilizationTime { get; }
    }
}
