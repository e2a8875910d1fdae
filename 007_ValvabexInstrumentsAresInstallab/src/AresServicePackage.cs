/*
 * Builds the AresRSC service package, with its product defaulting to the USB port, and fills its
 * Items from the default service protocol list.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Protocols;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.Instruments.Ares.Installables
{
    [ExportedContainer(Label = "Default", Type = typeof(Package))]
    public class AresServicePackage : ProductPackage
    {

        public AresServicePackage() : base(AresProducts.GetAres("AresRSC", "USB"))
        {
            this.Name = "MaxwellRSC.Service";
        }

        public override void Create()
        {
            // Locking the instance runs the replace-and-populate step one caller at a time among
            // code that also locks this package.
            lock (this)
            {
                this.Items = new StoredItemList();
                this.Items.Populate(AssemblyProtocols.DefaultServiceProtocols, this.ParentID.Value);
            }
        }

        public void Create(IParameters AresParameters)
        {
            if (AresParameters != null)
            {
                AresParameters.Validate();

                this.Product = AresProducts.GetAres(AresParameters["Name"].AsString, AresParameters["PortName"].AsString);
            }

            // Create runs whether or not parameters were given, so Items is rebuilt after any
            // product change.
            this.Create();
        }
    }
}
