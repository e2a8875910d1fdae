/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace Valvabex.Generics.FW
{
    public delegate void WaitOnRebootDelegate();
    
}
