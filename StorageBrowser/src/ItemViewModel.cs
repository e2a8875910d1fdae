/*
 * Base view model for any stored item, plus a factory that picks a specialized subclass from the
 * item's type ID. Create compares the ID against IDs derived from each known payload type's full
 * name. For protocol, styled protocol and part number items it converts the payload and assigns it
 * through a property, because those subclasses' constructors do not load it. Unmatched types fall
 * back to a plain ItemViewModel that shows only tags.
 */
namespace StorageBrowser
{
    using System.Collections.Generic;
    using Valvabex.Generics;
    using Valvabex.Generics.Business.Inventory;
    using Valvabex.Protocols;
    using Valvabex.Products;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.Results;
    using Misc;
    using Valvabex.Instruments;
    using Valvabex.Protocols.Sequencer;

    public class ItemViewModel : ObservableModel
    {
        public ItemViewModel(StoredItem model)
        {
            StoredItem = model;

            // Tags are converted once here, so later changes to the model's tags are not
            // reflected.
            Tags = ItemBase.FromParameters(model.Tags.Values);
        }

        public StoredItem StoredItem { get; private set; }

        public IEnumerable<ItemBase> Tags { get; private set; }

        /// <summary>
        /// Empty by default; subclasses holding a converted payload override it to write that
        /// payload back into the stored item.
        /// </summary>
        public virtual void UpdateModel()
        {
        }

        public static ItemViewModel Create(StoredItem storedItem)
        {
            var itemTypeID = storedItem.TypeID;

            // Branches are checked in order and the first matching ID wins; each comparison
            // recomputes the ID from the type's full name.
            if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(Protocol).FullName))
            {
                var protocol = storedItem.As<Protocol>();

                return new ProtocolViewModel(storedItem)
                {
                    Protocol = protocol
                };
            }
            else if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(Product).FullName))
            {
                return new ProductViewModel(storedItem);
            }
            else if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(Valvabex.Generics.Business.AuditRecord).FullName))
            {
                return new AuditRecordViewModel(storedItem);
            }
            else if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(Result).FullName))
            {
                return new ResultViewModel(storedItem);
            }
            else if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(Valvabex.Generics.Business.Inventory.PartNumber).FullName))
            {
                var partNumber = storedItem.As<PartNumber>();

                // Part numbers use the generic parameter view model, and Parameter must be set
                // here because its Name and Value getters dereference that field.
                return new ParameterViewModel(storedItem)
                {
                    Parameter = partNumber
                };
            }
            else if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(StyledProtocol).FullName))
            {
                var styledProtocol = storedItem.As<StyledProtocol>();

                return new StyledProtocolViewModel(storedItem)
                {
                    Protocol = styledProtocol
                };
            }
            else if (itemTypeID == GuidFactory.FromString(typeof(StoredItem), typeof(NVSBackup).FullName))
            {
                return new NvsBackupViewModel(storedItem);
            }

            return new ItemViewModel(storedItem);
        }
    }
}
