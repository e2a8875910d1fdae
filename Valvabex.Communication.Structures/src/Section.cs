/*
 * Names the settings sections; SettingNVSDefaults is pinned to 99, apart from the others' 0 to 4.
 */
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
        SettingNVSDefaults = 99
    }
}
