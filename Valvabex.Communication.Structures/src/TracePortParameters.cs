/*
 * Bit flags for trace ports, combined with |; USB | UART1 is 5.
 */
using System;

namespace Valvabex.Communication.Structures
{
    [Flags]
    public enum TracePortParameters
    {
        USB = 0x1,
        UART0 = 0x2,
        UART1 = 0x4
    }
}
