/*
 * Exposes an untyped, settable value; ICached builds on this interface.
 */
namespace Valvabex.Generics
{
    public interface IValue
    {
        object Value { get; set; }
    }
}
