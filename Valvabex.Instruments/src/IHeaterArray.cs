/*
 * Heater contract whose read-only indexer returns an automatic heater by position.
 */
using Valvabex.Generics;
namespace Valvabex.Instruments
{
	public interface IHeaterArray: IHeater, IComponent, IInitializable
	{
		IHeaterAuto this[ int index ]
        {
            get;
        }
	}
}
