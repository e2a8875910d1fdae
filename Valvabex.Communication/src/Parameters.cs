using System;
using System.Collections.Generic;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  /// <summary>
  /// Mapping between named firmware errors and custom messages.
  /// </summary>
  public class ChannelCustomFWMessageMap
        : Dictionary<FirmwareExceptionCode, List<string[]>>
  {
    /// <summary>
    /// A single code can carry several messages; a null DiagnosticSubString makes the entry match
    /// any diagnostic text for that code.
    /// </summary>
    public void RegisterMessage(FirmwareExceptionCode Code, string Message, string DiagnosticSubString = null)
    {
      if (!this.ContainsKey(Code))
        Add(Code, new List<String[]>());

      this[Code].Add(new string[] { Message, DiagnosticSubString } );
    }

    /// <summary>
    /// Entries are tried in registration order and the first match wins, so a catch-all null entry
    /// registered early hides later, more specific ones.
    /// </summary>
    public string GetMessage(FirmwareExceptionCode Code, string DiagnosticString)
    {
      if (!this.ContainsKey(Code))
        return null;

      foreach (string[] msg in this[Code])
      {
        if (msg.Length == 2)
        {
          //Any substring would do
          if (msg[1] == null || DiagnosticString.Contains(msg[1]))
            return msg[0];
        }
      }
      // Null tells the caller to fall back to the default firmware message.
      return null;
    }
  }

  [Contains(Key = "ChannelRequestToResponseTimeout", Type = typeof(TimeSpan))]
  [Contains(Key = "ChannelRequestToMonitorMatchTimeout", Type = typeof(TimeSpan))]
  [Contains(Key = "ChannelRequestToMonitorMatchPolling", Type = typeof(TimeSpan))]
  [Contains(Key = "ChannelTransactionIDStandardRange", Type = typeof(UInt32))]
  [Contains(Key = "ChannelSessionControl", Type = typeof(Boolean), Optional = true)]
  [Contains(Key = "ChannelSessionControlDebug", Type = typeof(Boolean), Optional = true)]
  [Contains(Key = "ChannelDisconnectTimeout", Type = typeof(TimeSpan))]
  [Contains(Key = "ChannelTerminateSessionTimeout", Type = typeof(TimeSpan))]
  [Contains(Key = "ChannelIdleThreshold", Type = typeof(TimeSpan))]
  [Contains(Key = "ChannelIdleMonitoring", Type = typeof(Boolean))]
  [Contains(Key = "ChannelTermSessionOnException", Type = typeof(Boolean))]
  [Contains(Key = "ChannelCustomFWMessageMap", Type = typeof(ChannelCustomFWMessageMap), Optional = true)]
  public class ChannelParameters
    : ParameterList
  {
    public ChannelParameters()
      : base()
    {
      //Set default values (overridable through Settings or App/Config file)
      Add(new Parameter() { Name = "ChannelRequestToResponseTimeout", Value = TimeSpan.FromSeconds(2) });
      Add(new Parameter() { Name = "ChannelRequestToMonitorMatchTimeout", Value = TimeSpan.FromHours(12) });
      Add(new Parameter() { Name = "ChannelRequestToMonitorMatchPolling", Value = TimeSpan.FromMilliseconds(10) });
      // Size of the transaction ID range; 9900 matches the documented ID range of 0 to 9899.
      Add(new Parameter() { Name = "ChannelTransactionIDStandardRange", Value = 9900 });

      //Pack/unpack
      Add(new Parameter() { Name = "ChannelDisconnectTimeout", Value = TimeSpan.FromMilliseconds(100) });

      //Session-based timeout hanging (Slot B).
      Add(new Parameter() { Name = "ChannelTerminateSessionTimeout", Value = TimeSpan.FromMilliseconds(50) });

      //The required Idle time
      Add(new Parameter() { Name = "ChannelIdleThreshold", Value = TimeSpan.FromSeconds(2) });
      Add(new Parameter() { Name = "ChannelIdleMonitoring", Value = true });

      //NOTE: For secure operation with firmware "SsessB_* and IsessB_* commands".
      Add(new Parameter() { Name = "ChannelSessionControl", Value = true });
      Add(new Parameter() { Name = "ChannelTermSessionOnException", Value = true });

      // Values loaded from configuration override the defaults above, so Validate checks the
      // merged result.
      Configuration.Retrieve(this);
      Validate();
    }

    /// <summary>
    /// Custom firmware exception messages for a particular channel.
    /// This is used with GetFunctional and GetPreFunctional functions that throw exceptions.
    /// </summary>
    /// <remarks>If map is null or a default firmware message should be returned.</remarks>
    public ChannelCustomFWMessageMap CustomFWMessages
    {
        get
        {
            IParameter param = null;
            // The map key is optional, so an absent entry returns null rather than throwing.
            if (TryGetValue("ChannelCustomFWMessageMap", out param) == true)
                return param.AsTypeOf<ChannelCustomFWMessageMap>();
            return null;
        }
        set
        {
            AddAsParameter("ChannelCustomFWMessageMap", value);
        }
    }
  }
}
