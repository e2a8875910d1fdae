/*
 * Bit flags for channels, combined with |; USB | ETH is 9.
 */
using System;

namespace Valvabex.Communication.Structures
{
    [Flags]
    public enum CommunicationChannelsParams
    {
        USB = 0x1,
        UART0 = 0x2,
        UART1 = 0x4,
        ETH = 0x8
    }
}
