/*
 * Supplies one-entry part number lists: AS4500 for the RSC and AS4600 for the FSC. Each getter
 * returns a fresh list on every read.
 */
using Valvabex.Generics.Business.Inventory;

namespace Valvabex.Instruments.Ares.Installables
{
	public static class AresPartNumbers
	{
		public static PartNumbers Registry
		{
			get
			{
				return new PartNumbers
				{
					new PartNumber { Name = "AS4500", DisplayName = "Maxwell RSC", Value = "AresRSC"}
				};
			}
		}

		public static PartNumbers FSCRegistry
		{
			get
			{
				return new PartNumbers
				{
					new PartNumber { Name = "AS4600", DisplayName = "Maxwell FSC", Value = "AresFSC"}
				};
			}
		}
	}
}
