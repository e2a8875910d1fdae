/*
 * Bit flags for interlock sources; All combines Touchsensor and Door.
 */
using System;

namespace Valvabex.Instruments.Ares
{
    [Flags]
    public enum InterlockType
    {
        None = 0,
        Touchsensor = 1,
        Door = 2,
        All = Touchsensor | Door,
    }
}
