using Valvabex.Generics;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Contains extensions methods for ParameterList to extract typed parameters
    /// </summary>
    public static class ParameterListExtensions
    {
        /// <summary>
        /// Gets a string representation of a parameter
        /// </summary>
        /// <param name="paramList">this parameter list</param>
        /// <param name="key">name of parameter</param>
        /// <returns>string value of the parameter</returns>
        public static string TryGetStringValue(this ParameterList paramList, string key)
        {
            // A missing key returns an empty string, not null, so callers cannot tell a missing
            // parameter from one stored as empty.
            string p = "";
            IParameter param;
            if (paramList.TryGetValue(key, out param))
            {
                p = param.AsString;
            }

            return p;
        }

        /// <summary>
        /// Gets an int representation of a parameter
        /// </summary>
        /// <param name="paramList">this parameter list</param>
        /// <param name="key">name of parameter</param>
        /// <returns>int value of the parameter</returns>
        public static int? TryGetIntValue(this ParameterList paramList, string key)
        {
            int? p = null;
            IParameter param;
            if (paramList.TryGetValue(key, out param))
            {
                // A stored value is returned as is, zero included; only a missing key gives null.
                p = param.AsInt;
            }

            return p;
        }

        /// <summary>
        /// Gets a double representation of a parameter
        /// </summary>
        /// <param name="paramList">this parameter list</param>
        /// <param name="key">name of parameter</param>
        /// <returns>double value of the parameter</returns>
        public static double? TryGetDoubleValue(this ParameterList paramList, string key)
        {
            double? p = null;
            IParameter param;
            if (paramList.TryGetValue(key, out param))
            {
                // As with ints, a stored value is returned as is, 0.0 included.
                p = param.AsDouble;
            }

            return p;
        }

        /// <summary>
        /// Gets a bool representation of a parameter
        /// </summary>
        /// <param name="paramList">this parameter list</param>
        /// <param name="key">name of parameter</param>
        /// <returns>bool value of the parameter</returns>
        public static bool TryGetBoolValue(this ParameterList paramList, string key)
        {
            // A missing key reads as false, the same as a stored false.
            bool p = false;
            IParameter param;
            if (paramList.TryGetValue(key, out param))
            {
                p = param.AsBoolean;
            }

            return p;
        }
    }
}
