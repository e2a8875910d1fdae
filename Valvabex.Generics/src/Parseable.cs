/*
 * Derived types supply a pattern, and TryParse and TryMatch test text against it.
 */
using System.Text.RegularExpressions;

namespace Valvabex.Generics
{
    /// <summary>
    /// Base of objects parsed from text matching their RegularExpressionPattern.
    /// </summary>
    public abstract class Parseable : IParseable
    {
        public abstract string RegularExpressionPattern { get; }

        public virtual bool TryParse(string ToParse)
        {
            Match Matched;
            return TryMatch(ToParse, out Matched);
        }

        public virtual bool TryMatch(string ToParse, out Match Matched)
        {
            // Null text is searched as empty; the pattern matches anywhere unless it is anchored.
            Matched = Regex.Match(ToParse ?? string.Empty, RegularExpressionPattern);
            return Matched.Success;
        }
    }
}
