/*
 * Transport kinds for devices; USB, the only member, has value zero.
 */
using System;

namespace Valvabex.Generics.FW.Devices
{
    [Flags]
    public enum DeviceTechnology : int
    {
        USB,
    }
}
