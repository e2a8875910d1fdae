/*
 * Defines which item types an Ares install covers, and a StorageSetup subclass that installs a
 * package's items. Install either hands everything to the base setup, or picks out products,
 * protocols and kits by stored type ID according to DeploySelection flags. Selected products first
 * take on the setup parameters.
 */
using System;
using Metadata = Valvabex.Metadata;
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Installables;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// All is 0xFFFF, which covers every defined bit, so HasFlag on All is true for each flag.
    /// </summary>
    [System.FlagsAttribute]
    public enum DeploySelection
    {
        None    = 0,
        All     = ushort.MaxValue,
        Product = (1 << 0),
        Protocols = (1 << 1),
        Kits = (1 << 2)
    }


    public class Deployment : StorageSetup
    {
        string          m_DeployName;  
        internal const string ProductName = "Name";
        internal const string ProductPortName = "PortName";

        /// <summary>
        /// Starts with empty parameters and no items. The admin tool uses this form for uninstall.
        /// </summary>
        public Deployment(string DeployName = "AresCSC48") : base(new ParameterList(), null, DeployName) 
        {
            m_DeployName = DeployName;
        }

        /// <summary>
        /// The package name replaces the DeployName argument for m_DeployName. The installables
        /// take on the package's name and version, which pack then serializes.
        /// </summary>
        public Deployment(IParameters Parameters, Package DeployPackage, string DeployName = "AresCSC48") : base(Parameters, DeployPackage.Items, DeployName)
        {
            m_DeployName = DeployPackage.Name;
            Installables.Name = DeployPackage.Name;
            Installables.Version = DeployPackage.Version;
        }

        public override Guid ID => GuidFactory.FromString(TypeID, Name);
        public override Type TypeID => typeof(InstrumentProxy);

        /// <summary>
        /// None installs nothing. All passes a null selection to the base setup, which skips the
        /// parameter merge below. Any other mix installs only matching items; for example,
        /// Product|Protocols selects products and protocols and skips kits.
        /// </summary>
        public void Install(bool ForceReinstall = true, DeploySelection ToInstall = DeploySelection.All)
        {
            if (ToInstall == DeploySelection.None)
                return;
  
            if (ToInstall == DeploySelection.All)
            {
                base.Install(ForceReinstall, null);
                return;
            }

            Metadata.IdentifiableList selected = new Metadata.IdentifiableList();

            foreach (IStoredItem item in Installables.Items.Values)
            {
                StoredItem  storedItem = (StoredItem)item;

                if ((storedItem.TypeID == StoredItem.GetTypeID(typeof(Product))) && ToInstall.HasFlag(DeploySelection.Product))
                {
                    Product  product = storedItem.As<Product>();
                    // Copies the command-line parameters, such as Name and PortName, into the
                    // product's properties before it is stored.
                    product.Properties.Merge(this.SetupParameters);
                    storedItem.UpdateData(product);
                    selected.Add(storedItem.ID);
                }
                else if ((storedItem.TypeID == StoredItem.GetTypeID(typeof(Protocol))) && ToInstall.HasFlag(DeploySelection.Protocols))
                {
                    selected.Add(storedItem.ID);
                }
                else if ((storedItem.TypeID == StoredItem.GetTypeID(typeof(AresKit))) && ToInstall.HasFlag(DeploySelection.Kits))
                {
                    selected.Add(storedItem.ID);
                }
            }
            base.Install(ForceReinstall, selected);
        }
    }
}
