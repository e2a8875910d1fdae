namespace Valvabex.Instruments {
    /// <summary>
    /// The level of reaction to axis drifting.
    /// </summary>
    public enum DriftReactionLevel
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        Disable = 0,

        /// <summary>
        /// Owner will receive an event if registered
        /// </summary>
        Event = 1,

        /// <summary>
        /// Will trigger an exception
        /// </summary>
        Exception = 2
    }
}
