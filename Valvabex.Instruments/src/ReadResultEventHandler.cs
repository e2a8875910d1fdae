/*
 * Declares a callback signature taking one ReadResult message and returning nothing.
 */
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    public delegate void ReadResultEventHandler(ReadResult message);
}
