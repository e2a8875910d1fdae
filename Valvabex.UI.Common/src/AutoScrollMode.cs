/*
 * Names three auto-scroll settings, numbered 0, 1 and 2 in declared order.
 */
namespace Valvabex.UI.Common
{
    public enum AutoScrollMode
    {
        DontScrollOnCommandsOnly,
        DontScroll,
        Scroll
    }
}
