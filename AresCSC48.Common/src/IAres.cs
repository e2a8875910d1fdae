using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Instrument with its hardware components
    /// </summary>
    public interface IAres : IFlowControl, IInstrumentControllers
        {
        /// <summary>
        /// Diagnostics exposes the raw sensor arrays and the instrument status.
        /// </summary>
        IAresDiagnostics Diagnostics { get; }
        
        IHeater Heater { get; }

        ILamp UVLamp { get; }

        ITray Tray { get; }

        IPlungerBar PlungerBar { get;  }

        IMagnetBar MagnetBar { get; }

        /// <summary>
        /// This is the member for combined moves of both bars, alongside the separate bar members.
        /// </summary>
        IPlungerAndMagnetBars PlungerAndMagnetBars { get; }
        
        IDoor Door { get; }

        IAresOptoInterrupters OptoInterrupters { get; }

        /// <summary>
        /// Context of the instrument: communication channel and events.
        /// </summary>
        IInstrumentContext Context { get; }
        }
    }
