/*
 * Wraps a session command structure in a MessageCommand and a SessionRequestCommand, giving a
 * Request that uses the session formatter.
 */
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  public static class RequestFactory
  {
    public static Request Create<TCommandStructure>(TCommandStructure instance) 
        where TCommandStructure : Session, ICommandStructure
    {
        return new SessionRequestCommand<TCommandStructure>(new MessageCommand<TCommandStructure>(instance));
    }
  }
}
