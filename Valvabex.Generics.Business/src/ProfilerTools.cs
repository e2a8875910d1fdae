/*
 * Profiler contracts: an enum of operation types, an enum of modes, and an interface that counts
 * steps and running time per operation type and raises OnMetricsChange with updated metrics.
 */
using System;

namespace Valvabex.Generics.Business
{
	public delegate void MetricsHandler(ProfiledMetrics Updated);

	public enum ProfilerOperationType
	{
		System = 0,
		Write = 1,
		Read = 2,
		User = 3,
		Motion = 4,
		Exclusive = 5,
		Execute = 6,
		Component = 7,
		Wait = 8,
		Query = 9
	}

	public enum ProfilerMode
	{
		Exclusive = 0,
		Runtime = 1,
		/// <summary>
		/// Shared is the runtime mode under the name callers give it.
		/// </summary>
		Shared = Runtime,
		PerOperation = 2
	}

	public interface IProfiler : IInitializable
	{
		/// <summary>
		/// Steps defaults to 1 and RunningTime to null, so a bare call passes one step and no
		/// running time.
		/// </summary>
		void Increment(ProfilerOperationType Type, int Steps = 1, TimeSpan? RunningTime = null);
		void Increment(ProfilerOperationType Type, ProfiledMetrics ToAdd);
		int this[ProfilerOperationType Type] { get; }
		ProfiledMetrics Metrics { get; }
		event MetricsHandler OnMetricsChange;
		ProfilerMode Mode { get; set; }
		bool IsExclusive { get; }
	}
}
