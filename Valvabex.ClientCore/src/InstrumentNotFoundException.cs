using System;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Raised when the required controller product is missing
    /// </summary>
    public class InstrumentNotFoundException : InstrumentConnectionException
    {
        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="message">Users error message</param>
        public InstrumentNotFoundException(string message) 
            : base(message)
        {
            
        }

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="message">Users error message</param>
        /// <param name="inner">Error</param>
        public InstrumentNotFoundException(string message, Exception inner)
             : base(message, inner)
        {

        }
    }
}
