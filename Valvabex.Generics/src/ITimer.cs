using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to a timer object</summary>
	public interface ITimer
	{
		/// <summary>Runs state machine</summary>
        /// <param name="TimeSkew">The simulated elapsed time</param>
		void      Execute     (double TimeSkew=0);
        
        /// <summary>Aborts any executing state machine</summary>
        void      Abort       ();

        /// <summary>Gets a boolean value indicating whether or not the timer is running</summary>
		bool      IsRunning   { get; }

        /// <summary>Gets the TimeSpan timer has been running</summary>
        TimeSpan  Lifetime    { get; }
	}
}
