namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// TrayStatus gives the status of the tray on the entry view of the tray 
    /// and store extraction report and quantus report for the future refference.
    /// </summary>
    public enum TrayStatus
    {
        /// <summary>
        /// Tray status is none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Tray status is LH preprocessed.
        /// </summary>
        LHPreprocessed = 1,

        /// <summary>
        /// Preprocess is done and this state is used to display the report and
        /// QuantusReport Data.
        /// </summary>
        Extraction = 2,

        ///<summary>
        /// Tray is in completed state.
        ///</summary>
        Completed = 3
    }
}
