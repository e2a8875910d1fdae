namespace Valvabex.Generics
{
    /// <summary>Interface to an object that is both globally unique and human-readably named</summary>
    public interface IIdentifiableName : IIdentifiable, INameable
    {
    }
}
