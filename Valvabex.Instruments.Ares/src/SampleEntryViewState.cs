namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Provides instrument status information.
    /// </summary>
    public enum SampleEntryViewState
    {
        /// <summary>
        /// View state is extracting.
        /// </summary>
        Extracting,

        /// <summary>
        /// View state is measuring extraction.
        /// </summary>
        MeasuringExtraction,

        /// <summary>
        /// View state is measuring report volume.
        /// </summary>
        MeasuringReport,

        EnteringSamples
    }
}
