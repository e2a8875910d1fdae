using System;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Raised when an error occures while connecting to a controller
    /// </summary>
    public class InstrumentConnectionException : Exception
    {
        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="message">Users error message</param>
        public InstrumentConnectionException(string message) 
            : base (message)
        {

        }

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="message">Users error message</param>
        /// <param name="inner">Error</param>
        public InstrumentConnectionException(string message, Exception inner)
             : base (message, inner)
        {

        }
    }
}
