/*
 * Adds only a TComponent type parameter, constrained to IComponent, over InstrumentProxy.
 */
using Valvabex.Communication;
using Valvabex.Generics.Business;
using System.Linq.Expressions;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
    public abstract class InstrumentProxyDynamic<TComponent> : InstrumentProxy where TComponent : IComponent
    {
    }
}
