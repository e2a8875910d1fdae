/*
 * Formats strings through named renderers. Each StringFormatterBase subclass supplies a Name and a
 * Format for a single string, and the base class joins the results when given an argument array.
 * StringFormattingFactory keeps renderers in a static dictionary keyed by Name, so every factory
 * instance shares one registry. Render looks up a renderer by that key and passes it the
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valvabex.Generics.Formatting
{
    /// <summary>
    /// Provieds a base instructure for implement string formatters.
    /// </summary>
    public abstract class StringFormatterBase : IFormattable<string>, INameable
    {
        #region IFormattable<string> Members

        public abstract string Format(string Argument);
        
        public string Format(object[] Arguments)
        {
            if (null == Arguments)
                return string.Empty;

            // The cast succeeds only when the runtime array is a string[]. An object[] that merely
            // holds strings is rejected with ArgumentException.
            var v = Arguments as string[];
            if (null == v)
                throw new ArgumentException("Arguments");

            var sb = new StringBuilder();
            foreach (var s in v)
                sb.Append(Format(s));

            return sb.ToString();
        }
        #endregion


        #region IFormattable<string> Members


        public string Format()
        {
            return Name;
        }       
        #endregion

        #region INameable Member

        public abstract string Name { get; }
        #endregion
    }

    public class StringFormattingFactory
    {
        public static Dictionary<string, IFormattable<string>> Mapper = new Dictionary<string, IFormattable<string>>();

        public void RegisterRenderer(StringFormatterBase Renderer)
        {
            // Format() returns Name, so this checks the same key that Add uses. A second renderer
            // with a name already present is silently ignored.
            if (Mapper.ContainsKey(Renderer.Format()))
                return;

            Mapper.Add(Renderer.Name, Renderer);
        }

        public string Render(string Type, string[] Arguments)
        {
            // A type with no registered renderer yields an empty string instead of an error.
            if (!Mapper.ContainsKey(Type))
                return string.Empty; //NOP 

            return (Mapper[Type] as IFormattable<string>).Format(Arguments);
        }

        /// <summary>
        /// Renders Type, the formatted result of Argument.
        /// </summary>
        ///	
        /// <param name="Type">
        /// The type.
        /// </param>
        ///	
        /// <param name="Argument">
        /// The argument.
        /// </param>
        ///	
        /// <returns>
        /// A string.
        /// </returns>
        public string Render(string Type, string Argument)
        {
            var v = new List<string>();
            v.Add(Argument);

            // Wrapping the argument in a string[] lets it pass the cast in Format(object[]).
            return Render(Type, v.ToArray());
        }
    }
}
