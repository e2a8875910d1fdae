using System;

using Valvabex.Communication;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  /// <summary>
  /// Response message from Idle(true)
  /// </summary>
  public class ResponseSession
    : Response
  {
    private Operation m_Parsed = new Operation();

    /// <summary>
    /// A handle to a ResponseSession data. 
    /// </summary>
    /// <remarks>Extracts and contains the SID/Session information from the generic Response. </remarks>
    /// <param name="ToParse">The response from which to extract and hold SID information.</param>
    public ResponseSession(Response ToParse)
      : base(ToParse)
    {
      ParseAs(m_Parsed);
    }  

    /// <summary>
    /// Determines if this request/response represents an open/valid session.
    /// </summary>
    public Boolean IsSessionActive
    {
      get
      {
        // Empty or whitespace fields count as no session, and so does a reply starting with
        // "ISESS_s_". The comparison is ordinal and case-sensitive.
        return (!string.IsNullOrWhiteSpace(Fields) && !Fields.StartsWith("ISESS_s_", StringComparison.Ordinal)); 
      }
    }
  }
}
