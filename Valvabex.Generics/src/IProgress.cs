using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can determine how much of a task is complete</summary>
	public interface IProgress
	{
        /// <summary>Gets the percentage (integer from 0 to 100) of a task that is complete</summary>
        int PercentageComplete { get; }
	}
}
