/*
 * Session requests pass their message text to RequestCommand unchanged; the only member they
 * change is Formatter. The generic form takes its text from MessageCommand.ToString.
 */
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  /// <summary>
  /// Message request that encapsulates the SID/Session handling.
  /// </summary>
  public class SessionRequestCommand
    : RequestCommand
  {
    #region Static

    #region Constructors

    public SessionRequestCommand(string Message)
      : base(Message)
    { }
    #endregion
    #endregion

    #region Implementation

    public override string Formatter
    {
      // Argument 0 is padded to at least four digits and placed before '$' and argument 1, so 7
      // and "a=1" give "0007$a=1".
      get { return "{0:D4}${1}"; }
    }

    #endregion
  }

  public class SessionRequestCommand<TCommandStructure>
    : SessionRequestCommand
    where TCommandStructure : ICommandStructure
  {
    public SessionRequestCommand(MessageCommand<TCommandStructure> Message)
      : base(Message.ToString())
    { }
  }
}
