/*
 * Defines the default installable package for the Ares product, whose Create fills a fresh
 * stored-item list with everything to install. That list holds the product, its part numbers, a
 * simulator copy of the product, a global and a per-instance audit scope, the system protocols and
 * the exporters. The overload that takes parameters can first replace the product with one built
 * from a name and port, then runs the same fill.
 */
using System;
using System.Linq;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.Inventory;
using Valvabex.Generics.Extensions;

using Valvabex.StorageManager.Contracts;

using Valvabex.Products;
using Valvabex.Communication;

using Valvabex.Protocols;


namespace Valvabex.Instruments.Ares.Installables
{
    [ExportedContainer(Label = "Default", Type = typeof(Package))]
    public class AresPresetsPackage : ProductPackage
    {
        public AresPresetsPackage() 
            : base(AresProducts.GetAres(AresProducts.TemplateName48, "USB"))
        {
            Name = "Maxwell48";
        }

        public override void Create()
        {
            lock (this)
            {
                // Items is replaced rather than cleared, so each call rebuilds the whole list from
                // scratch.
                Items = new StoredItemList();

                Items.Add(new StoredItem(Product, StoredItemAttributes.Default) { ParentID = ParentID.Value });

                Items.Populate(AresPartNumbers.Registry.Values, ParentID.Value, StoredItemAttributes.Default);

                // The simulator is a clone flagged as a collector and renamed with a "Sim" suffix,
                // and its ID is derived from that new name. It also carries port simulation
                // settings and the registry's first part number name.
                var sim = Product.Clone<Product>();
                sim.Attributes = ProductAttributes.Collector;
                sim.Name += "Sim";
                sim.ID = GuidFactory.FromString(typeof(IProduct), sim.Name);
                
                sim.RuntimeProperties.Merge(new PortSimParameters());
                sim.RuntimeProperties.AddAsParameter("PartNumber", AresPartNumbers.Registry.First().Value.Name);

                Items.Add(new StoredItem(sim, StoredItemAttributes.Default) { ParentID = ParentID.Value });

                // The global scope's ID is rehashed from the product's class ID and the instance
                // scope's from the product's own ID; unlike the other items, both scopes are added
                // without a parent ID.
                Items.Add(new StoredItem(new AuditScope()
                {
                    ID   = GuidFactory.Rehash(typeof(AuditScope), Product.ClassID),
                    Name = "Audit.Global"
                }, StoredItemAttributes.Default));

                Items.Add(new StoredItem(new AuditScope() 
                {
                    ID = GuidFactory.Rehash(typeof(AuditScope), Product.ID), 
                    Name = "Audit.Instance." + Product.ID 
                }, StoredItemAttributes.Default));

                Items.Populate(AresProtocols.DefaultSystemProtocols, ParentID.Value, StoredItemAttributes.Hidden);
                
                Items.Populate(AresExporters.DefaultExporters, ParentID.Value, StoredItemAttributes.Hidden);

            }
        }

        /// <summary>
        /// Null parameters keep the product set by the constructor; otherwise they are validated
        /// and must supply Name and PortName.
        /// </summary>
        public void Create(IParameters AresParameters) 
        {
            if (AresParameters != null) 
            {
                AresParameters.Validate();
                Product = AresProducts.GetAres(AresParameters["Name"].AsString, AresParameters["PortName"].AsString);
            }

            Create();
        }
    }
}
