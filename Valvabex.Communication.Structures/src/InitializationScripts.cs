using System;
using System.Xml.Serialization;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Enum used for accessing initialization scripts settings.
    /// </summary>
    public enum InitializationScripts
    {
        /// <summary>
        /// Implicit values 0 and 1.
        /// </summary>
        NextScriptIndex,
        InitScriptStorage,
        /// <summary>
        /// The index of the script to run next.
        /// </summary>
        InitScriptIndex = NextScriptIndex
    }
}
