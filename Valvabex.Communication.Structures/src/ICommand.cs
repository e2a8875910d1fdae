using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// A firmware command: ToString gives its wire text, TryParse reads it back.
    /// </summary>
    public interface ICommand : IParseable
    {
        void Validate();
    }
}
