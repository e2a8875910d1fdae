/*
 * Builds the AresFSC service package, with its product defaulting to the USB port, and fills its
 * Items from the FSC service protocol list.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Protocols;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.Instruments.Ares.Installables
{
    [ExportedContainer(Label = "Default", Type = typeof(Package))]
    public class AresFSCServicePackage : ProductPackage
    {

        public AresFSCServicePackage() : base(AresProducts.GetAres("AresFSC", "USB"))
        {
            this.Name = "MaxwellFSC.Service";
        }

        public override void Create()
        {
            lock (this)
            {
                // A fresh list is made on each call, so repeated Create calls do not pile up
                // items.
                this.Items = new StoredItemList();
                this.Items.Populate(AssemblyProtocols.DefaultServiceProtocolsFSC, this.ParentID.Value);
            }
        }

        public void Create(IParameters AresParameters)
        {
            // A null argument keeps the product set in the constructor; otherwise Validate runs
            // before the Name and PortName entries pick a new product.
            if (AresParameters != null)
            {
                AresParameters.Validate();

                this.Product = AresProducts.GetAres(AresParameters["Name"].AsString, AresParameters["PortName"].AsString);
            }

            this.Create();
        }
    }
}
