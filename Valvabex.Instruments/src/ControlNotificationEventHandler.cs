/*
 * Handler type for events that deliver a control notification result message.
 */
namespace Valvabex.Instruments
{
	public delegate void ControlNotificationEventHandler(Valvabex.Communication.Structures.ControlNotificationResult message);
}
