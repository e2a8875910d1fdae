using System;

using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  /// <summary>
  /// Response message received when Operation structure is used.
  /// </summary>
  /// <remarks>This class adds additional support for Go->False determination as well as operation status</remarks>
  public class ResponseOperation
    : Response {

    private Operation m_Parsed = new Operation();

    public ResponseOperation(Response ToParse)
      : base(ToParse)
    {
      // The response is parsed once at construction, and IsComplete reads the cached fields.
      ParseAs(m_Parsed);
    }

    /// <summary>
    /// Determines if this response represents a completed operation.
    /// </summary>
    public Boolean IsComplete
    {
      get 
      {
        // An Unknown status throws instead of guessing, so callers must check Status before
        // asking.
        if (ResponseStatus.Unknown == this.Status)
          throw new InvalidOperationException("Unknown state");

        //Complete only when not processing and not in progress
        return 1 != m_Parsed.go && ResponseStatus.InProgress != this.Status;
      }
    }
  }
}
