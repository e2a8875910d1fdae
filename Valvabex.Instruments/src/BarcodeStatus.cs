namespace Valvabex.Instruments
{
	/// <summary>
	/// Outcome of a barcode read.
	/// </summary>
	public enum BarcodeStatus
	{
		/// <summary>
		/// Success
		/// </summary>
		Ok = 0,

		/// <summary>
		/// Error occured while getting the barcode information
		/// </summary>
		Error = 1,

		/// <summary>
		/// The results of reading barcode information is unavailable
		/// </summary>
		Unavailable = 2,
	}
}
