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
    }
}
