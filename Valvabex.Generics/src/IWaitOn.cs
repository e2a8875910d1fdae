/*
 * A blocking wait with an optional context and timeout, and a matching Unblock call.
 */
using System;

namespace Valvabex.Generics
{
    public interface IWaitOn
    {
        bool WaitOn(object WaitContext = null, TimeSpan? Timeout = null);
        void Unblock(object WaitContext = null);
    }
}
