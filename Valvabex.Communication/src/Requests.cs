using System;
using System.Text;

using Valvabex.Communication.Structures;
using Valvabex.Generics.Attributes;

namespace Valvabex.Communication
{
  #region Request

  /// <summary>
  /// Request reads the next result in the queue.
  /// </summary>
  public class RequestResult
    : RequestQuery<Result>
  {
    public RequestResult()
      : base(new MessageQuery<Result>(new Result()))
    { }
  }

  /// <summary>
  /// Request reads the pending exception, if one occured.
  /// <para/>
  /// Response to this request is an ResponseIOException instance and as such can be cast/automapped to it.
  /// </summary>
  public class RequestIOException
    : RequestQuery<IOException>
  { 
    public RequestIOException()
      : base(new MessageQuery<IOException>(new IOException()))
    { }
  }

  #endregion

  #region Response

  /// <summary>
  /// Associates with RequestResult and ReadResultString
  /// </summary>
  public class ResponseResult
    : Response
  {
    /// <summary>
    /// Construct from response, consuming member variables
    /// </summary>
    /// <param name="response">Response that will be consumed and RES data extracted.</param>
    public ResponseResult(Response response)
      : base(response)
    {
      // Only the r field of the parsed Result is kept.
      Result res = new Result();
      ParseAs(res);
      ResultString = res.r;
    }

    /// <summary>
    /// Access to result string
    /// </summary>
    public String ResultString { get; private set; }
  }

  /// <summary>
  /// Response to RequestIOException
  /// </summary>
    public class ResponseIOException
        : Response
    {
        /// <summary>
        /// Construct from response, consuming member variables.
        /// </summary>
        /// <param name="response">Response that will be consumed and EXCP data extracted.</param>
        public ResponseIOException(Response response)
            : base(response)
        {
            IOException parsed = new IOException();
            ParseAs(parsed);
            DiagnosticString = parsed.s;
            ExceptionCode = parsed.code;
        }

        //NOTE: This is a special case where the SC cannot independently determine these motor drift/stall situations.
        //      As such the software will determine this based on. Additionally, once this is set the command
        //      will no longer progress until another command is issued, that is an application/user should reset the
        //      scanner instead of terminating/disconnecting from it as if no error occured. Normal disconnect (Terminate method)
        //      is the same a just turning off the scanner. Explicit handling of these two constants will be the reset
        //      flag. If it is reset the stop, in invalid signal state, will be turned off.
        public const string Stall = "Stall detected";
        public const string Drift = "Drift detected";
        
        /// <summary>
        /// Diagnostic string for specific exception flagged
        /// </summary>
        public string DiagnosticString { get; private set; }

        /// <summary>
        /// Exception code for specific exception flagged.
        /// </summary>
        public Int16 ExceptionCode { get; private set; }

        /// <summary>
        /// Generates the exception message.
        /// </summary>
        /// <param name="Prefix">The prefix.</param>
        /// <returns>Exception message.</returns>
        private string GetExceptionMessage(string Prefix)
        {
            // Produces "Prefix (code)" when there is no diagnostic text, and "Prefix (code: text)"
            // otherwise, for example "Result queue overflow (103)".
            StringBuilder message = new StringBuilder(Prefix);

            if (string.IsNullOrEmpty(DiagnosticString) == true)
            {
                message.AppendFormat(" ({0})", ExceptionCode);
            }
            else
            {
                message.AppendFormat(" ({0}: {1})", ExceptionCode, DiagnosticString);
            }

            return message.ToString();
        }

        /// <summary>
        /// Without a map, or if mapping fails, the built-in exception for the code is returned. A
        /// custom message always becomes an InvalidOperationException, whatever type the built-in
        /// mapping would use.
        /// </summary>
        public Exception AsCustomException(ChannelCustomFWMessageMap CustomMessageMap)
        {
            if (CustomMessageMap == null)
                return this.AsException;

            try
            {
                string message = CustomMessageMap.GetMessage(
                    (FirmwareExceptionCode)this.ExceptionCode, this.DiagnosticString);

                // No matching custom entry means the built-in message is used.
                return (message == null) ? AsException : new InvalidOperationException(message);
            }
            catch
            {
                return this.AsException;
            }
        }

        /// <summary>
        /// Gets response as an exception.
        /// </summary>
        /// <returns>Exception that represents this response message</returns>
        public Exception AsException
        {
            get
            {
                Exception ex = null;

                // The exception type follows the code family, for example the 3xx codes map to
                // TimeoutException. Callers may catch by type, so changing a type changes their
                // behaviour.
                switch (this.ExceptionCode)
                {
                    case 101:
                        ex = new InvalidOperationException(GetExceptionMessage("Operation aborted by host"));
                        break;
                    case 102:
                        ex = new AccessViolationException(GetExceptionMessage("Writing to a read-only parameter"));
                        break;
                    case 103:
                        ex = new OverflowException(GetExceptionMessage("Result queue overflow"));
                        break;
                    case 104:
                        ex = new InvalidOperationException(GetExceptionMessage("Open door detected during operation"));
                        break;
                    case 105:
                        ex = new TimeoutException(GetExceptionMessage("Previous session has timed-out, device disconnected?"));
                        break;
                    case 106:
                        ex = new ArgumentException(GetExceptionMessage("Unrecognized or missing parameter"));
                        break;
                    case 107:
                        ex = new InvalidOperationException(GetExceptionMessage("Brownout detected"));
                        break;
                    case 108:
                        ex = new OperationCanceledException(GetExceptionMessage("Operation terminated"));
                        break;
                    case 109:
                        ex = new InvalidOperationException(GetExceptionMessage("Attempt to resume active task"));
                        break;
                    case 110:
                        ex = new InvalidOperationException(GetExceptionMessage("Session aborted"));
                        break;
                    case 111:
                        ex = new InvalidOperationException(GetExceptionMessage("Unexpected task event"));
                        break;
                    case 112:
                        ex = new InvalidOperationException(GetExceptionMessage("SID access failure"));
                        break;
                    case 113:
                        ex = new InvalidOperationException(GetExceptionMessage("Interlock failure"));
                        break;
                    case 201:
                        ex = new InvalidOperationException(GetExceptionMessage("Reference position loss"));
                        break;
                    case 202:
                        ex = new InvalidOperationException(GetExceptionMessage("Motion controller messagebox full"));
                        break;
                    case 203:
                        ex = new InvalidOperationException(GetExceptionMessage("Motion controller stop forced"));
                        break;
                    case 204:
                        ex = new InvalidOperationException(GetExceptionMessage("Reference position loss (Underrun)"));
                        break;
                    case 205:
                        ex = new InvalidOperationException(GetExceptionMessage("Axis already in motion"));
                        break;
                    case 301:
                        ex = new TimeoutException(GetExceptionMessage("Firmware read operation timeout"));
                        break;
                    case 302:
                        ex = new TimeoutException(GetExceptionMessage("Firmware write operation timeout"));
                        break;
                    case 303:
                        ex = new TimeoutException(GetExceptionMessage("FPGA corrupt"));
                        break;
                    case 304:
                        ex = new TimeoutException(GetExceptionMessage("ADC status invalid"));
                        break;
                    case 401:
                        ex = new InvalidOperationException(GetExceptionMessage("Head loopback failure"));
                        break;
                    case 501:
                        ex = new InvalidOperationException(GetExceptionMessage("Touch sensor interlock failure"));
                        break;
                    case 601:
                        ex = new InvalidOperationException(GetExceptionMessage("Requested number of ADC samples is too low"));
                        break;
                    case 602:
                        ex = new InvalidOperationException(GetExceptionMessage("Requested number of ADC samples is too high"));
                        break;
                    case 603:
                        ex = new InvalidOperationException(GetExceptionMessage("Invalid acquisition channel index"));
                        break;
                    case 604:
                        ex = new InvalidOperationException(GetExceptionMessage("Bad capital letter"));
                        break;
                    case 605:
                        ex = new InvalidOperationException(GetExceptionMessage("CPS is too high for the PPR"));
                        break;
                    case 606:
                        ex = new InvalidOperationException(GetExceptionMessage("Stitch cannot be 0"));
                        break;

                    //NOTE: This addition is special, instead of being caused by the SC and set at that level.
                    //      software will determine this based on. Additionally, once this is set the command
                    //      will no longer progress until another command is issued, that is an application/user should reset the
                    //      scanner instead of terminating/disconnecting from it as if no error occured. Normal disconnect (Terminate method)
                    //      is the same a just turning off the scanner. Explicit handling of these two constants will be the reset
                    //      flag. If it is reset the stop, in invalid signal state, will be turned off.
                    case 208:
                        // The Stall and Drift texts are public constants, so code that inspects
                        // the message can compare against them directly.
                        ex = new InvalidOperationException(GetExceptionMessage(Stall));
                        break;
                    case 207:
                        ex = new InvalidOperationException(GetExceptionMessage(Drift));
                        break;
                    case 507:
                        ex = new InvalidOperationException(GetExceptionMessage("Laser fault"));
                        break;

                    default:
                        // An unmapped code falls back to the raw response text as a
                        // NotSupportedException.
                        ex = new NotSupportedException(this.Message);
                        break;
                }

                return ex;
            }
        }
    }

  #endregion
}
