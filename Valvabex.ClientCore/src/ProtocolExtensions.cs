using Valvabex.Generics.Attributes;
using Valvabex.Protocols;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Common extensions to <see cref="Protocol"/>
    /// </summary>
    public static class ProtocolExtensions
    {
        /// <summary>
        /// Adds a strongly typed parameter as a required parameter of a protocol
        /// </summary>
        /// <param name="protocol">Protocol</param>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value</param>
        public static void AddRequiredParameter(this Protocol protocol, string name, object value)
        {
            // The value is wrapped as a parameter under the given name; duplicate names are
            // handled by AddAsParameter.
            protocol.MetaData.Execution.RequiredParameters.AddAsParameter(name, value);
        }

        /// <summary>
        /// Returns the supported baseline version of a protocol
        /// </summary>
        /// <param name="protocol">Protocol</param>
        /// <returns>Supported version of protocol</returns>
        public static SupportedVersion GetVersion(this Protocol protocol)
        {
            // Returns the baseline version as stored in the metadata, with no null checks along
            // the chain.
            return protocol.MetaData.Versioning.SupportedBaselineVersion;
        }
    }
}
