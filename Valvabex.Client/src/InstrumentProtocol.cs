namespace Valvabex.Client
{
    using System;
    using Valvabex.ClientCore;
    using Valvabex.Protocols;
    using Valvabex.Protocols.Sequencer;
    /// <summary>
    /// An instrument protocol
    /// </summary>
    public class InstrumentProtocol
    {
        /// <summary>
        /// Unique name of the protocol (used when checking equality)
        /// </summary>
        public String Name { get { return Protocol.Name; } }

        /// <summary>
        /// Gets the string representation of this object
        /// </summary>
        /// <returns>The string representation of this object</returns>
        public override string ToString()
        {
            // Protocol lists show the protocol name as their text.
            return Name;
        }

        /// <summary>
        /// Set by the repository when the wrapper is created; every public member reads through it.
        /// </summary>
        internal Protocol Protocol { get; set; }

        /// <summary>
        /// Adds a protocol variable (initial script environment variable)
        /// </summary>
        /// <param name="name">The name of the variable</param>
        /// <param name="value">The value to assign to that variable</param>
        public void AddVariable(String name, Object value)
        {
            // Variables are added to the wrapped protocol itself, so every later run of this same
            // instance carries them.
            Protocol.AddRequiredParameter(name, value);
        }

    }
}
