/*
 * Lists four states a peripheral can report: ready, busy, error, unavailable.
 */
using System.Runtime.CompilerServices;

using Valvabex.Generics;

using log4net;

namespace Valvabex.Instruments
{
    public enum PeripheralStatus
    {
        Ready,
        Busy,
        Error,
        Unavailable,
    }
}
