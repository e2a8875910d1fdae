using System;

using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Creates an instance of the given type and parses the text into it; text the type does not
    /// match throws.
    /// </summary>
    public static class ParseableFactory<T> where T : IParseable
    {
        public static T Parse(Type ParseableType, string ToParse)
        {
            if (!typeof(T).IsAssignableFrom(ParseableType))
                throw new ArgumentException(string.Format("{0} is not a {1}", ParseableType, typeof(T).Name), "ParseableType");

            T parsed = (T)Activator.CreateInstance(ParseableType);
            if (!parsed.TryParse(ToParse))
                throw new ArgumentException(string.Format("'{0}' is not a valid {1}", ToParse, ParseableType.Name), "ToParse");

            return parsed;
        }

        public static T Parse(string ToParse)
        {
            return Parse(typeof(T), ToParse);
        }
    }
}
