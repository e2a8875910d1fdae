namespace Valvabex.Generics
{
    /// <summary>Interface to an object that executes with pre and post execution hooks</summary>
    public interface IExecutableWithHooks : IExecutable, IExecutableHooks
    {
    }
}
