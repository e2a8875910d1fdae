namespace Valvabex.Instruments.Ares.ViewModels
{
    ///<summary>
    /// Provides the input validation status.
    ///</summary>
    public enum ValidationStatus
    {
        ///<summary>
        /// Validation passed.
        ///</summary>
        Passed = 0,

        ///<summary>
        /// Validation warning condition encountered.
        ///</summary>
        Warning = 1,

        ///<summary>
        ///Validation failed.
        ///</summary>
        Failed = 2,

        ///<summary>
        /// Validation warning condition with information.
        ///</summary>
        WarningInfo = 3
    };
}
