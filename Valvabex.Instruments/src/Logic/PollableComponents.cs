using System;
using System.Collections.Generic;

using Valvabex.Instruments.Interfaces;
using Valvabex.Generics;

namespace Valvabex.Instruments.Logic
{
    /// <summary>
    /// Base class for poll-driven peripherals. Use PollableComponents to
    /// periodically retrieve data from the peripherals.
    /// </summary>
    public abstract class PollableComponent: IPollable
    {
        /// <summary>
        /// Provides polling action for the peripheral.
        /// Will get data and set the content of PolledParameters
        /// ParameterList.
        /// </summary>
        /// <param name="PolledParameters">ParameterList to report
        /// and keep historic record of the polled values</param>
        public abstract void ProcessPolling( ParameterList PolledParameters );

        /// <summary>
        /// <see cref="IPollable.ProcessPollingWithIntervalSatisfied(ParameterList)"/>
        /// </summary>
        /// <param name="PolledParameters"><see cref="IPollable.ProcessPollingWithIntervalSatisfied(ParameterList)"/></param>
        /// <returns><see cref="IPollable.ProcessPollingWithIntervalSatisfied(ParameterList)"/></returns>
        public virtual Boolean ProcessPollingWithIntervalSatisfied( ParameterList PolledParameters )
        {
            // Locks on the instance so a polling call and a NextPolling read see the same
            // last-poll time.
            lock( this )
            {
                // A zero interval disables polling.
                if( TimeSpan.Zero == this.PollingInterval )
                { return false; }

                // Zero means the component was never polled or the interval has elapsed.
                if( TimeSpan.Zero == this.NextPolling )
                {
                    try
                    {
                        ProcessPolling( PolledParameters );
                    }
                    finally
                    {
                        // The timestamp updates even if polling throws, so a failing component
                        // waits a full interval before it retries.
                        m_LastPolled = DateTime.UtcNow;
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Defines the polling interval for the component
        /// <see cref="IPollable.PollingInterval"/>
        /// </summary>
        public virtual TimeSpan PollingInterval
        {
            get; protected set;
        }

        /// <summary>
        /// <see cref="IPollable.NextPolling"/>
        /// </summary>
        public virtual TimeSpan NextPolling
        {
            get
            {
                lock( this )
                {
                    // A component that has never been polled is due at once.
                    if( DateTime.MinValue == m_LastPolled )
                    { return TimeSpan.Zero; }

                    var sincePolled = (DateTime.UtcNow - m_LastPolled);

                    // Remaining wait; e.g. a 2 s interval polled 0.5 s ago gives 1.5 s. A gap
                    // exactly equal to the interval leaves zero as well.
                    return sincePolled > this.PollingInterval ? 
                        TimeSpan.Zero : 
                        this.PollingInterval - sincePolled;
                }
            }
        }

        /// <summary>
        /// Keeps the value read using <see cref="NextPolling"/>
        /// </summary>
        private DateTime m_LastPolled = DateTime.MinValue;
    }

    /// <summary>
    /// Provides an additional processing method for a collection of pollable components.
    /// </summary>
    public static class PollableCollection
    {
        /// <summary>
        /// Provides a helper to chain polling action for a collection
        /// of PollableComponents. Will poll of eache Pollable which is due for
        /// polling reporting it to the appropriate parameter list.
        /// </summary>
        /// <param name="Collection">The collection to extend</param>
        /// <param name="PolledParameters">The list of parameters to report with polled values</param>
        public static void ProcessPollingWithIntervalSatisfied( 
            this IEnumerable<IPollable> Collection, 
            ParameterList PolledParameters )
        {
            // Components that are not due return false and are skipped; an exception from one
            // stops the rest.
            foreach( var pollable in Collection )
            {
                pollable.ProcessPollingWithIntervalSatisfied( PolledParameters );
            }
        }
    }
}
