using Valvabex.Generics;

namespace Valvabex.StorageManager.Contracts
{
    /// <summary>
    /// Named identifier that also carries a tag list of parameters.
    /// </summary>
    public interface IStoredID:IIdentifiableName
    {
        ParameterList Tags  { get; }
    }
}
