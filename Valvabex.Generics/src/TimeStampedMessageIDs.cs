/*
 * Fixed message text for device disconnects: one plain message and one for a firmware timeout.
 */
namespace Valvabex.Generics
{
    public static class TimeStampedMessageIDs
    {
        public const string DeviceDisconnected = "Device removed";
        public const string DeviceDisconnectedFirmwareTimeout = "Device disconnected, firmware timeout";
    }
}
