/*
 * A stored entry's name and identity, validation, and a list of tag parameters.
 */
using Valvabex.Generics;

namespace Valvabex.StorageManager.Contracts
{
    public interface IStoredID:IIdentifiableName, IValidate
    {
        ParameterList Tags  { get; }
    }
}
