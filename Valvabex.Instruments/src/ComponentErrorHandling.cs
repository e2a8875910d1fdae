using System;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Defines how to handle malfunction/component errors
    /// </summary>
    [Flags]
    public enum ComponentErrorHandling
    {
        /// <summary>
        /// By default, an instrument instance will exercise the following flags
        /// (<see cref="Log"/> while <see cref="Exception "/> is not thrown.
        /// </summary>
        Default = 0,
        /// <summary>
        /// An <see cref="Valvabex.Generics.ExceptionWithPayload"/> is thrown with a 
        /// description about the component and the error that led to the failure.
        /// </summary>
        Exception = 1,
        /// <summary>
        /// An argument is emitted to an attached event as a request to exclude or faulty a component
        /// </summary>
        ExceptionEvent = 2,
        /// <summary>
        /// An error/deviation/assertion or problem in a component object is logged 
        /// if this flag is set
        /// </summary>
        Log = 4
    }
}
