/*
 * Exposes read-write runtime flags; the NVS controller contract inherits this interface.
 */
namespace Valvabex.Instruments
{
	public interface IInstrumentStatus
	{
		RuntimeFlags Runtime { get; set; }
	}
}
