using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can be formatted</summary>
    /// <typeparam name="FormattedType">The type of the produced formatted object</typeparam>
	public interface IFormattable <FormattedType>
	{
        /// <summary>Format this instance</summary>
        /// <returns>Formatted instance</returns>
		FormattedType Format  ();

        /// <summary>Formats this instance with the specified arguments</summary>
        /// <param name="Arguments">Arguments to use to format</param>
        /// <returns>Formatted instance</returns>
		FormattedType Format  (object[] Arguments);
	}
}
