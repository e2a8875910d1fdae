/*
 * Query request built from a typed query message, using that message's ToString text as the body.
 */
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    public class RequestQuery<TCommandStructure> : RequestQuery where TCommandStructure : ICommandStructure
    {
        public RequestQuery(MessageQuery<TCommandStructure> Message)
            : base(Message.ToString())
        {
        }
    }
}
