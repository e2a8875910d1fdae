/*
 * Applies a component's error-handling flags to an exception, with Default resolving to Log plus
 * ExceptionEvent. The flags are acted on in order: log, then raise the context's Throw event, then
 * rethrow. When Exception is not set, the method returns normally and the calling controller falls
 * back to its own result.
 */
using System;
using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments
{
    public static class InstrumentExtensions
    {
        public static void Handle(this Exception Exc, IComponent Component, IInstrumentBase Proxy)
        {
            ComponentErrorHandling finalApproach = Component.ErrorHandling == ComponentErrorHandling.Default
                      ? ComponentErrorHandling.Log | ComponentErrorHandling.ExceptionEvent
                      : Component.ErrorHandling;

            if ((finalApproach & ComponentErrorHandling.Log) == ComponentErrorHandling.Log)
            {
                Proxy.Logger.Error(string.Format("{0} Failure", Component), Exc);
            }
            if ((finalApproach & ComponentErrorHandling.ExceptionEvent) == ComponentErrorHandling.ExceptionEvent) { Proxy.Context.Events.Throw(Component, Exc); }
            // Because the same exception object is thrown again, callers that set the Exception
            // flag see the original exception.
            if ((finalApproach & ComponentErrorHandling.Exception) == ComponentErrorHandling.Exception) { throw Exc; }
        }
    }
}
