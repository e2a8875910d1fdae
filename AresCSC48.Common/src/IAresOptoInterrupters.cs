 
namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Opto interrupter states
    /// </summary>
    public interface IAresOptoInterrupters
        {
        /// <summary>
        /// Get axes with both axes
        /// </summary>
        bool[] AxesOI { get; }

        /// <summary>
        /// Get whether the door is closed
        /// </summary>
        /// <returns></returns>
        bool[] GetDoorState();
        }
    }
