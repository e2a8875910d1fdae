namespace Valvabex.Communication
{
    public enum ChannelStatus
    {
        Unknown = 0,

        Initialized,

        Connecting,

        Connected,

        Aborting,

        CommandFailed,

        Disconnecting,

        Disconnected,

        Finalizing,

        Finalized,

        /// <summary>
        /// Up is a connected channel; from NearlyDisconnected on, the channel is going away and
        /// reads no more results.
        /// </summary>
        Up = Connected,
        NearlyDisconnected = Disconnecting,
    }
}
