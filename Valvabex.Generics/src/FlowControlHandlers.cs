/*
 * Delegate for flow control events such as OnPaused; Context defaults to null.
 */
namespace Valvabex.Generics
{
    public delegate void FlowControlHandler(object Context=null);
}
