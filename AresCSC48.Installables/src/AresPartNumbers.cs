/*
 * Builds a fresh one-entry part-number registry on each read; the presets package stores its
 * entries and gives the first entry's name to the simulator product.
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
                return new PartNumbers() 
                {
                    new PartNumber() 
                    { 
                        Name = "AS8000",
                        DisplayName = "Maxwell CSC 48",
                        Value = "AresCSC48"
                    }
                };
            }
        }
    }
}
