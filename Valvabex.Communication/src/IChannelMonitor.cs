using System;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    public interface IChannelMonitor : IFlowControl, IDisposable
    {
        #region methods

        void OnPacketReceived(IPort sender, Packet data);

        /// <summary>
        /// Returns the response when a match has 
        /// occurred on the monitored channel
        /// </summary>
        /// <returns></returns>
        Response Matched { get; }

        /// <summary>
        /// Waits on the monitored channel having a incoming message
        /// matching the registered message. Note that the interface also
        /// publishes the structure as a property to increase the flexibility
        /// of the monitor object.
        /// </summary>
        /// <returns></returns>
        bool WaitOne(TimeSpan Timeout);

        #endregion

        #region properties

        /// <summary>
        /// Returns the channel monitored with this instance
        /// </summary>
        Channel Monitored { get; }

        /// <summary>
        /// Returns the resolution of the underlying monitor
        /// </summary>
        TimeSpan MonitorResolution { get; }

        /// <summary>
        /// Gets the status of the underlying monitor
        /// </summary>
        ChannelMonitorStatus Status { get; }

        #endregion
    }
}
