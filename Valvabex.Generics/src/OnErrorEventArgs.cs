using System;

namespace Valvabex.Generics
{
    /// <summary>Native EventArgs object for passing exceptions</summary>
    public class OnErrorEventArgs : EventArgs
    {
        /// <summary>Initializes the class with an exception to raised</summary>
        /// <param name="ToRaise">The value of the exception</param>
        public OnErrorEventArgs(Exception ToRaise)
        {
            // Null is rejected here, so Error is never null at construction.
            this.Error = Validations.NotNull(ToRaise, "ToRaise");
        }

        /// <summary>Holder for an exception</summary>
        public Exception Error { get; set; }
    }
}
