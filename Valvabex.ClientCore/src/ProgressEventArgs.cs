using System;
using System.ComponentModel;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// ProgressEventArgs
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Returns a new instance
        /// <param name="message">Progress message</param>
        /// <param name="e">Progress event</param>
        /// </summary>
        public ProgressEventArgs(string message, ProgressChangedEventArgs e)
        {
            // Only the message and percentage are kept, so the UserState carried by the source
            // event is dropped; a null e throws here.
            ProgressMessage = message;
            // Passed through without range checks, so any value the source event carries reaches
            // handlers unchanged.
            ProgressPercentage = e.ProgressPercentage;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Sequence engine progress
        /// </summary>
        public string ProgressMessage { get; protected set; }

        /// <summary>
        /// Sequence engine progress
        /// </summary>
        public int ProgressPercentage { get; protected set; }

        #endregion Properties
    }
}
