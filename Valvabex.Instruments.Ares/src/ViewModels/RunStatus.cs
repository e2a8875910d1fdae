namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// An enumeration of protocol run statuses. These indicate whether the protocol is started
    /// to run, currently running, aborted or complete
    /// </summary>
    public enum RunStatus
    {
        ///<summary>
        /// Method execution is not yet started.
        ///</summary>
        NotStarted = 0,

        ///<summary>
        /// Method execution is in progress.
        ///</summary>
        Running = 1,

        ///<summary>
        /// Method execution is aborted while in progress.
        ///</summary>
        Aborted = 2,

        ///<summary>
        /// Method execution is done and completed.
        ///</summary>
        Complete = 3
    }
}
