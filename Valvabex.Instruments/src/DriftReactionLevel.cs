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
        Exception = 2,

        /// <summary>
        /// Drift is fatal: an exception
        /// </summary>
        Fatal = Exception,

        /// <summary>
        /// Move the axis back to its home position
        /// </summary>
        MoveToHome = 3,

        /// <summary>
        /// The encoder's reading is taken as definitive
        /// </summary>
        DREncoderDefinitive = 4
    }
}
