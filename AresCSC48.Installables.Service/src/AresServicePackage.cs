/*
 * Defines a service package for an Ares48 product over USB whose items are the default service
 * protocols, stored read-only. Create fills the item list, and the overload that takes parameters
 * first validates them and swaps in the product they name.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Products;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using System;

namespace Valvabex.Instruments.Ares.Installables
{
    [ExportedContainer(Label = "Default", Type = typeof(Package))]
    public class AresServicePackage : ProductPackage
    {
        public AresServicePackage() : base(AresProducts.GetAres("Ares48", "USB"))
        {
            Name = "Maxwell48.Service";
        }

        public override void Create()
        {
            lock (this)
            {
                Items = new StoredItemList();
                Items.Populate(AssemblyProtocols.DefaultServiceProtocols, ParentID.Value, StoredItemAttributes.ReadOnly);
            }
        }

        public void Create(IParameters AresParameters)
        {
            if (AresParameters != null)
            {
                AresParameters.Validate();
                // Product is replaced only when parameters are given. With null, the product set
                // by the constructor stays.
                Product = AresProducts.GetAres(AresParameters["Name"].AsString, AresParameters["PortName"].AsString);
            }
            Create();
        }

    }
}
