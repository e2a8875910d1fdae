using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Protocols;
using Valvabex.Communication.Utilities;

namespace Valvabex.Instruments.Ares
{
  /// <summary>
  /// Power LED
  /// </summary>
  public class AresPowerLED : ILamp
  {
    public System.TimeSpan UtilizationTime { get { throw new System.NotSupportedException(); } }

    public uint UtilizationCount { get { throw new System.NotSupportedException(); } }

    private readonly IAresInternal m_InternalProxy;

    internal AresPowerLED(IAresInternal InternalProxy)
    {
      // A null proxy fails at construction.
      m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");      
    }

    #region ILamp Implementation
    //----------------------------------------------------
    /// <summary>
    /// Turns lamp off.
    /// </summary>
    public void TurnOff()
    {
        // Gpp1BitControl holds the whole port state. Only the power LED bit is cleared, and the
        // full value is written so other outputs on the port keep their state.
        AresInstrumentProxyGlobal.Gpp1BitControl = AresInstrumentProxyGlobal.Gpp1BitControl & ~(int) OPCommandUtility.Port1StateMask.PowerLed;
        m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberPowerLed"].AsInt, AresInstrumentProxyGlobal.Gpp1BitControl);
    }

    //----------------------------------------------------
    /// <summary>
    /// Turns lamp on.
    /// </summary>
    public void TurnOn()
    {
      
        // Only the power LED bit is set before the full port value is written.
        AresInstrumentProxyGlobal.Gpp1BitControl = AresInstrumentProxyGlobal.Gpp1BitControl | (int) OPCommandUtility.Port1StateMask.PowerLed;
        m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberPowerLed"].AsInt, AresInstrumentProxyGlobal.Gpp1BitControl);
    }
    #endregion ---------

    #region IInitializable
    //----------------------------------------------------
    /// <summary>
    /// Performs component initialization sequence.
    /// </summary>
    /// <remarks>
    /// When component is in error state this method will cause reinitialization.
    /// </remarks>
    public void Initialize()
    {
    }

    //----------------------------------------------------
    /// <summary>
    /// Initializes guts of the component.
    /// </summary>
    /// <param name="Parameters">Can be passed as null</param>
    public void Sleep(params object[] Parameters)
    {
      // Sleep leaves the LED off.
      TurnOff();
    }

    //----------------------------------------------------
    /// <summary>
    /// Performs actual shutdown of a component.
    /// </summary>
    public void Shutdown()
    {
    }

    //----------------------------------------------------
    /// <summary>
    /// Defines component's behavior when some error is detected.
    /// </summary>
    public ComponentErrorHandling ErrorHandling
    {
      get;
      set;
    }

    //----------------------------------------------------
    /// <summary>
    /// Indicates if the lamp is turned on.
    /// </summary>
    public bool IsTurnedOn
    {
      get
      {
        // Reports the shared cached port value, not a read back from the hardware.
        return System.Convert.ToBoolean(AresInstrumentProxyGlobal.Gpp1BitControl & (int)OPCommandUtility.Port1StateMask.PowerLed);
      }
    }
    #endregion ---------
  }
}
