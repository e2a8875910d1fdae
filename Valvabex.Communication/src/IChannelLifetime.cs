using System;

using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    public interface IChannelLifetime : IFlowControl, IDisposable, IIdentifiableName
    {
        #region methods

        /// <summary>
        /// Connects the channel and initializes the underlying resources
        /// </summary>
        void Connect(ConnectionAttributes Attributes = ConnectionAttributes.Default);

        /// <summary>
        /// Disconnects the channel and finalizes underlying resources
        /// </summary>
        void Disconnect();

        #endregion

        #region properties

        /// <summary>
        /// Gets the channel status
        /// </summary>
        ChannelStatus Status { get; }

        /// <summary>
        /// Gets if the channel session is available (not in use); NOTE that
        /// this does not ensure that the channel is not in a connected state
        /// but identifies when the channel is not in use.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Contains the parameters which may influence the runtime intent
        /// of the channel object
        /// </summary>
        IParameters Parameters { get; }

        #endregion

        #region events
        /// <summary>
        /// Status update callback
        /// </summary>
        event OnChannelStatusHandler OnStatusUpdate;
        #endregion
    }
}
