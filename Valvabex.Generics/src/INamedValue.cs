namespace Valvabex.Generics
{
    /// <summary>Interface to a value known by a name</summary>
    public interface INamedValue : INameable, IValue
    {
    }
}
