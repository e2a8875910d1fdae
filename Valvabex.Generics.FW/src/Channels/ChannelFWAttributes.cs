/*
 * Combinable bit flags that set how a firmware channel behaves; Default turns on both
 * EraseAllOnWrite and BootFromFlash.
 */
using System;

using Valvabex.Generics;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Ports;
using Valvabex.Generics.FW.Devices;

namespace Valvabex.Generics.FW.Channels
{
    [Flags]
    public enum ChannelFWAttributes
    {
        None = 0,
        EraseAllOnWrite = 0x01,
        BootFromFlash = 0x02,
        Default = ChannelFWAttributes.EraseAllOnWrite | ChannelFWAttributes.BootFromFlash
    }
}
