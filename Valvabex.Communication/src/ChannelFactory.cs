using System;
using System.Collections.Generic;
using Valvabex.Generics;
using log4net;

namespace Valvabex.Communication
{
    /// <summary>
    /// Keeps one channel per port name in a static dictionary, and all access to it is under
    /// lock(Channels).
    /// </summary>
    public static class ChannelFactory
    {
        #region Private Data
        private static ILog m_Log = Generics.Log.Initialize();

        private static Dictionary<string, IChannelLifetime> Channels =
            new Dictionary<string, IChannelLifetime>();
        #endregion Private Data

        #region Activation

        private static IChannelLifetime Activate(IPort ChannelPort, ConnectionAttributes Attributes)
        {
            ChannelPort.NotNull("ChannelPort");

            IChannelLifetime toReturn = null;

            lock (Channels)
            {
                // The channel is registered before Connect. If Connect throws, the entry remains
                // with status Unknown, and the next call for that name reconnects it in the else
                // branch.
                if (!Channels.TryGetValue(ChannelPort.Name, out toReturn))
                {
                    toReturn = new Channel(ChannelPort);
                    Channels.Add(ChannelPort.Name, toReturn);
                    toReturn.Connect(Attributes);
                }
                else
                {
                    // Channels in any other state are returned as they are.
                    if (toReturn.Status.HasFlag(ChannelStatus.Disconnected) || toReturn.Status.HasFlag(ChannelStatus.Unknown))
                        toReturn.Connect(Attributes);
                }
            }

            toReturn.NotNull("Channel activation failure");
            m_Log.DebugFormat("Channel '{0}' activated for port '{1}'", toReturn.ID, toReturn.Name);

            return toReturn;
        }

        private static void Deactivate(IChannel ToDeactivate)
        {
            ToDeactivate.NotNull("Active");

            // An inactive channel is left registered and returns without error.
            if (!ToDeactivate.IsActive)
                return;

            lock (Channels)
            {
                // Throws when the channel's port name has no registered entry.
                if (!Channels.ContainsKey(ToDeactivate.Name))
                    throw new InvalidOperationException(string.Format("Channel {0} not found", ToDeactivate.ID));

                // Disconnect, removal and disposal happen under the same lock, so Activate cannot
                // hand out this instance midway.
                ToDeactivate.Disconnect();
                Channels.Remove(ToDeactivate.Name);
                ToDeactivate.Dispose();

                m_Log.DebugFormat("Channel '{0}' deactivated for port '{1}'", ToDeactivate.ID, ToDeactivate.Name);
            }
        }

        /// <summary>
        ////   Connect to an existing channel instance or creates a new
        ////   instance when required. The resulting channel is accessible through
        ////   the endpoint multiplexer system (IEndpoint).
        ////   A port is designated for a specific corresponding 1:1 channel.
        /// </summary>
        /// <param name="PortName">
        ////   Port name value should corresponding to an exact
        ////   match entry in the port pool, see PortModel
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        ////   Thrown when the PortName parameter has a null value or empty
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        ////   Thrown when connection to the port is not possible
        /// </exception>
        public static Channel Connect(string PortName, ConnectionAttributes Attributes = ConnectionAttributes.Default)
        {
            m_Log.DebugFormat("Channel creation request for port '{0}'", PortName);

            // Whitespace-only names are rejected because the name is trimmed before the check.
            PortName.Trim().NotNullNorEmpty("PortName");

            Channel toReturn = Activate(PortFactory.GetByName(PortName), Attributes) as Channel;

            m_Log.DebugFormat("Channel '{0}' creation request for port '{1}' complete", toReturn.ID, PortName);
            return toReturn;
        }

        /// <summary>
        ////   Disconnect from an existing channel. The channel should be
        ////   already connected to a created and connected port.
        /// </summary>
        /// <param name="Active">
        ////   Active channel instance
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        ////   Thrown when the Active parameter has a null value
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        ////   Thrown when the Active instance is invalid, i.e., not created or connected
        /// </exception>
        public static void Disconnect(Channel Active)
        {
            // A null channel, or one below Connected, is a silent no-op.
            if (Active == null)
                return;

            if (Active.Status < ChannelStatus.Connected)
                return;

            m_Log.DebugFormat("Channel '{0}' disconnect requested", Active.ID);

            Deactivate(Active);
        }

        #endregion Activation
    }
}
