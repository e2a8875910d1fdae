namespace Valvabex.Instruments.Ares
{
    public interface IAresInstrumentStatus
    : Valvabex.Generics.IInstrumentStatus
    {
        /// <summary>
        /// Sets a value indicating whether this instance is executing.
        /// </summary>
        bool IsExecuting
        {
            // Write-only: this interface adds no getter for IsExecuting.
            set;
        }
    }
}
