/*
 * A device contract: a name plus its transport technology and USB identifier.
 */
namespace Valvabex.Generics.FW.Devices
{
    public interface IDeviceFW : INameable
    {
        DeviceTechnology Technology { get; }

        string USBIdentifier { get; }
    }


}
