using Valvabex.Instruments;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
  /// <summary>
  /// This class status functionalities for the Ares insturment.
  /// </summary>
  public class AresInstrumentStatus : IAresInstrumentStatus
  {
    internal AresInstrumentStatus(IAresInternal InternalProxy)
    {
      // A null proxy fails at construction.
      m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
    }

    #region IInstrumentStatus Members
    public RuntimeFlags Runtime
    {
      get
      {
        // Runtime is read from and written to NVS directly, with no copy held here.
        return m_InternalProxy.NVS.Runtime;
      }
      set
      {
        m_InternalProxy.NVS.Runtime = value;
      }
    }
    //--------------------------------------------------
    /// <summary>
    /// True if instrument is in eecution state - displaying popup window.
    /// </summary>
    public bool IsExecuting
    {
      // Write-only. It toggles just the Executing bit and keeps every other runtime flag.
      set
      {
        // Read-modify-write of the whole flag set through the Runtime property.
        if (value == true)
          this.Runtime |= RuntimeFlags.Executing;
        else
          this.Runtime &= ~RuntimeFlags.Executing;
      }
    }
    #endregion -------------------------------------

    #region private data
    private IAresInternal m_InternalProxy;
    #endregion -------------------------------------
  }
}
