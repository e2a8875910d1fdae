using System.Xml.Serialization;

namespace Valvabex.Communication.Structures
{
    public enum Section
    {
        CommunicationParameters,
        InstrumentVariables,
        InitializationScripts,
        SoftwareStorage,
        ExternalSoftwareStorage,
        /// <summary>
        /// The explicit 99 sits apart from the implicit 0 to 4.
        /// </summary>
        SettingNVSDefaults = 99,
        /// <summary>
        /// Other names callers use: the instrument variables hold the system information and the
        /// payload signature/page count, the software storage holds the payload pages, the external
        /// one the service firmware.
        /// </summary>
        SystemInfo = InstrumentVariables,
        Connection = InstrumentVariables,
        NVSPayload = SoftwareStorage,
        PayloadForFirmwareService = SoftwareStorage,
        ServiceFirmware = ExternalSoftwareStorage
    }
}
