using System;
using System.ComponentModel;

namespace Valvabex.Instruments.Ares.Services
{
    /// <summary>
    /// Ares specific progress event arguments, containing the progress
    /// message which must be reported through progress channel.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// ProgressEventArgs constructor.
        /// </summary>
        ///<param name="message">The progress message, to be reported.</param>
        ///<param name="e">The ProgressChangedEventArgs argument from
        ///                the IAresPreProcessor.Progress event.</param>
        public ProgressEventArgs(string message,
            ProgressChangedEventArgs e)
        {
            // Only the percentage is copied from e; e itself is not kept, and a null e throws here
            // with a NullReferenceException rather than an argument exception.
            ProgressMessage = message;
            // The percentage is taken as given, with no clamping to a range, so callers must not
            // assume it stays within 0 to 100.
            ProgressPercentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Gets the progress message (usually the tray type & the progress state)
        /// is reported through the extraction execution window.
        /// </summary>
        /// <remarks>The progress message will be shown in a message block
        /// on the Extraction execution window.</remarks>
        public string ProgressMessage { get; protected set; }

        /// <summary>
        /// Gets the progress percentage, reported with the progress message.
        /// Typically the sum of all tray percentages.
        /// </summary>
        /// <remarks>Currently this value is not in use, because protocol logic is limited
        /// to add two different values into the same progress bar calculation.</remarks>
        public int ProgressPercentage { get; protected set; }
    };
}
