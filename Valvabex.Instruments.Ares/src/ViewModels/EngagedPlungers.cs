namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// Indicates the engaged plungers status.
    /// </summary>
    public enum EngagedPlungers
    {
        /// <summary>
        /// Specifies that no plunger is engaged.
        /// </summary>
        None,

        /// <summary>
        /// Specifies that few plungers are engaged.
        /// </summary>
        Partial,

        /// <summary>
        /// Specifies that all plungers are engaged.
        /// </summary>
        All
    }
}
