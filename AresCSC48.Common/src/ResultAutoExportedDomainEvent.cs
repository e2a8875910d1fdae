using Valvabex.Generics.Business;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Defines the AresCSC48 domain model event raised when results of a completed run have been exported.
    /// </summary>
    public class ResultAutoExportedDomainEvent : IDomainEvent
    {
        /// <summary>
        /// The name of the file the results are exported to
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The descriptive name of the result exported
        /// </summary>
        public string ResultName { get; set; }
    }
}
