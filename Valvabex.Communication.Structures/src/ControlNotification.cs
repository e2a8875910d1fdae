using System;
using System.Xml.Serialization;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Enum class used for setting and querying control notifications. Contains list of properties teated as control notifications.
    /// </summary>
    public enum ControlNotification
    {
        /// <summary>
        /// Implicit values 0 to 2, so reordering members changes the numbers.
        /// </summary>
        EnableProtocolTermination,
        DisableProtocolTermination,
        Timestamp,
        /// <summary>
        /// The completion notice a finished protocol reports, "|D0".
        /// </summary>
        Success = EnableProtocolTermination
    }
}
