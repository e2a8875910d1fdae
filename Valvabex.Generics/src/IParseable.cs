using System;
using System.Text.RegularExpressions;

namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can be parsed</summary>
    public interface IParseable
    {
        /// <summary>Gets regular expression pattern associated with this object</summary>
        string RegularExpressionPattern { get; }

        /// <summary>Attempts to parse string</summary>
        /// <param name="ToParse">String to parse</param>
        /// <returns>True if parsing was successful</returns>
        bool TryParse(string ToParse);

        /// <summary>Attempts to match a strings</summary>
        /// <param name="ToParse">String to parse</param>
        /// <param name="Matched">Object representing the match</param>
        /// <returns>True if parsing was successful</returns>
        bool TryMatch (string ToParse, out Match Matched);
    }
}
