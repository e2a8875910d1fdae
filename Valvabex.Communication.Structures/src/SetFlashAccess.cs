namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Chooses what the controller boots into when the session ends: the firmware again, the
    /// firmware loader, or the chip's embedded loader.
    /// </summary>
    public class SetFlashAccess : Operation
    {
        public enum FlashAccessType
        {
            RestartFirmware = 0,
            FirmwareLoader = 1,
            Embedded = 2,
            Enable = 3,
        }

        public SetFlashAccess(FlashAccessType AccessType)
        {
            sq0 = new FWLoaderCommand { AccessType = AccessType }.ToString();
            go = 1;
        }
    }
}
