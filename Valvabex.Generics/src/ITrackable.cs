/*
 * Combines naming, validation, time stamps and refresh with a parameter set.
 */
using System.ServiceModel;

namespace Valvabex.Generics
{
    public interface ITrackable : IIdentifiableName, IValidate, ITimeStamped, IRefreshable
    {
        IParameters Properties { get; }
    }
}
