/*
 * Builds the stored items that install an FSC instrument package: the real product, its part
 * numbers, a simulated copy, two audit scopes, and the shared system protocols and exporters. The
 * parameterless Create rebuilds everything under a lock on the instance, while the overload can
 * first swap the product from supplied parameters. ParentID must hold a value before either call,
 * because the items read ParentID.Value.
 */
using System;
using System.Linq;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.Inventory;
using Valvabex.Generics.Extensions;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using CLO = Valvabex.Products.ProductAttributes;

namespace Valvabex.Instruments.Ares.Installables
{
	[ExportedContainer(Label = "Default", Type = typeof(Package))]
	public class AresFSCPresetsPackage : ProductPackage
	{
		public AresFSCPresetsPackage() : base(AresProducts.GetAres("AresFSC", "USB"), null)
		{
			base.Name = "MaxwellFSC";
		}


		public override void Create()
		{
			lock (this)
			{
				// A new list replaces any earlier one, so calling Create again does not pile up
				// duplicate items.
				base.Items = new StoredItemList();
				base.Items.Add
				(
					new StoredItem(Product, StoredItemAttributes.System) { ParentID = ParentID.Value }
				);
				base.Items.Populate(AresPartNumbers.FSCRegistry.Values, ParentID.Value, StoredItemAttributes.System, null);
				// The simulated twin is a clone whose attributes become only Simulated and whose
				// name gains "Sim". Its ID is derived from that new name, so it differs from the
				// real product's ID.
				var product = Product.Clone<Valvabex.Products.Product>();
				product.Attributes = CLO.Simulated;
				product.Name += "Sim";
				product.ID = GuidFactory.FromString(typeof(Valvabex.Products.IProduct), product.Name);
				product.RuntimeProperties.Merge(new PortSimParameters(), null, true, false, false);
				// Registry entries are rebuilt on each read, so First always gives AS4600 here.
				product.RuntimeProperties.AddAsParameter("PartNumber", AresPartNumbers.FSCRegistry.First().Value.Name);
				base.Items.Add
				(
					new StoredItem(product, StoredItemAttributes.System) { ParentID = ParentID.Value }
				);
				// Audit globally
				base.Items.Add
				(
					new StoredItem
					(
						new AuditScope
						{
							ID = Valvabex.Generics.GuidFactory.Rehash(typeof(AuditScope), this.Product.ClassID),
							Name = "Audit.Global"
						}
					)
				);
				// Audit locally
				base.Items.Add
				(
					new StoredItem
					(
						new AuditScope
						{
							ID = Valvabex.Generics.GuidFactory.Rehash(typeof(AuditScope), Product.ID),
							Name = "Audit.Instance." + Product.ID
						}
					)
				);
				base.Items.Populate(AresProtocols.DefaultSystemProtocols, ParentID.Value, StoredItemAttributes.Shared, null);
				base.Items.Populate(AresExporters.DefaultExporters, ParentID.Value, StoredItemAttributes.Shared, null);
			}
		}

		/// <summary>
		/// With null parameters the product set by the constructor is kept. Otherwise the
		/// parameters are validated, and Name and PortName choose the product before the items are
		/// built.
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
