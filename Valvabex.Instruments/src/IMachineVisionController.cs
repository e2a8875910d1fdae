/*
 * Component contract that returns machine vision information for a given camera index and
 * sub-command string.
 */
using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
	public interface IMachineVisionController: IValidate, IComponent, IInitializable
	{
		MachineVisionInfo GetMachineVisionInfo(int cameraIndex, string subCommand);
	}
}
