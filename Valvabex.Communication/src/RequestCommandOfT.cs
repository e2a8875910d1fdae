/*
 * Command request built from a typed command message, using that message's ToString text as the
 * body.
 */
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    public class RequestCommand<TCommandStructure> : RequestCommand where TCommandStructure : ICommandStructure
    {
        public RequestCommand(MessageCommand<TCommandStructure> Message)
            : base(Message.ToString())
        {
        }
    }
}
