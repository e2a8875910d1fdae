/*
 * Each method returns a command string for a machine vision action or target.
 */
namespace Valvabex.Instruments
{
	public interface IMachineVisionCommand
	{
		string Online();
		string Offline();

		string AllOfDeckTray();
		string Plungers();
		string Cartridges();
		string Tubes();
		string Foils();
		/// <summary>
		/// Overload of Foils that takes an index.
		/// </summary>
		string Foils(int index);

		string JobBooting();
		string ReBooting();
	}
}
