namespace Valvabex.Instruments.Ares.ViewModels
{
    ///<summary>
    /// Result type to be listed in reports listing page.
    ///</summary>
    public enum ResultType
    {
        ///<summary>
        /// List all known results.
        ///</summary>
        All = 0,

        ///<summary>
        /// List all service reports.
        ///</summary>
        Service,

        ///<summary>
        /// List all instrument related reports.
        ///</summary>
        System,

        ///<summary>
        /// List all extraction done reports.
        ///</summary>
        Extraction
    }
}
