/*
 * Lets any part of the library report status text, debug text and percent progress through one
 * shared instance, whose three events a user interface can subscribe to.
 */
using System;
using System.ComponentModel;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// One sender for the status, debug and progress messages of every part of the library.
    /// </summary>
    class MessageBroadcaster
    {
        /// <summary>
        /// Created once on first use of the class, so every caller shares the same object.
        /// </summary>
        private static readonly MessageBroadcaster instance = new MessageBroadcaster();

        internal static MessageBroadcaster Instance
        {
            get { return instance; }
        }

        internal event EventHandler<ProgressChangedEventArgs> StatusChanged;
        internal event EventHandler<ProgressChangedEventArgs> DebugMessageSent;
        internal event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal void BroadcastStatus(string message)
        {
            // With no subscriber nothing happens; the text travels as UserState with a percentage
            // of 0.
            StatusChanged?.Invoke(this, new ProgressChangedEventArgs(0, message));
        }

        internal void DebugWriteLine(string message)
        {
            DebugMessageSent?.Invoke(this, new ProgressChangedEventArgs(0, message));
        }

        internal void UpdateProgress(int percent)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, null));
        }
    }
}
