namespace Valvabex.Instruments
{
	/// <summary>
	/// Status values for the machine vision module, with Ok meaning normal operation.
	/// </summary>
	public enum MachineVisionStatus
	{
		/// <summary>
		/// The vision module is operating normally
		/// </summary>
		Ok = 0,

		/// <summary>
		/// Error occured while getting the machine vision information
		/// </summary>
		Error = 1,

		/// <summary>
		/// The results of the machine vision is unavailable
		/// </summary>
		Unavailable = 2,
	}
}
