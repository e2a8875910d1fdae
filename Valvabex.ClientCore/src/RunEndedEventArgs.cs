namespace Valvabex.ClientCore
{
    using System;
    using Valvabex.Generics;
    using Valvabex.Results;

    /// <summary>
    /// Represents run result event
    /// </summary>
    public class RunEndedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunEndedEventArgs" /> class.
        /// </summary>
        /// <param name="runInfo">The run information.</param>
        /// <param name="result">The result.</param>
        /// <param name="exception">The exception.</param>
        /// <exception cref="ArgumentNullException">runInfo</exception>
        public RunEndedEventArgs(ProtocolRunInfo runInfo, Result result, Exception exception)
        {
            // Throws on a null runInfo; result and exception may be null, as they are on success
            // or when no result was retrieved.
            Validations.NotNull(runInfo, nameof(runInfo));

            RunInfo = runInfo;
            Result = result;
            Exception = exception;
        }

        /// <summary>
        /// Gets the run information.
        /// </summary>
        /// <value>
        /// The run information.
        /// </value>
        public ProtocolRunInfo RunInfo { get; private set; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public Result Result { get; private set; }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public Exception Exception { get; private set; }
    }
}
