/*
 * Names the communication settings, valued 0 to 3 in declaration order.
 */
namespace Valvabex.Communication.Structures
{
    public enum CommunicationParameters
    {
        SessionTimeout,
        TracePorts,
        CommunicationChannels,
        BaudRate
    }
}
