using Valvabex.Generics;


namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Interface inherited from public class IAres
    /// <para/>Internal access to AresInstrumentProxy class
    /// </summary>
    internal interface IAresInternal : IInstrument, IFlowControlException
    {
        /// <summary>
        /// Events, interlocks and config are reachable only through this internal interface, not
        /// through IAres.
        /// </summary>
        AresInstrumentEvents Events { get; }
        AresInstrumentInterlocks Interlocks { get; }
        AresInstrumentConfig Config { get; }

        /// <summary>
        /// Axis 1 is the plunger bar and axis 2 the magnet bar.
        /// </summary>
        void SetCurrentLevelSettings(int axisID);
    }
}
