using System;

using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Barcode reader access by reader index.
	/// </summary>
	public interface IBarcodeController: IValidate, IComponent, IInitializable
	{
		/// <summary>
		/// Gets barcode information from the instrument.
		/// </summary>
		/// <param name="readerIndex">The reader index.</param>
		BarcodeInfo GetBarcodeInfo(Int32 readerIndex);
	}
}
