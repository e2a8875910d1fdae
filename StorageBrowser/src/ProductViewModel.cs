/*
 * Shows a product from a stored item as three parameter lists: product, runtime and default
 * properties. The lists are built once at construction. UpdateModel writes the product back into
 * the stored item, and CopyToClipboard builds a text summary.
 */
namespace StorageBrowser
{
    using System.Collections.Generic;
    using System.Text;
    using Valvabex.Products;
    using Valvabex.StorageManager.Contracts;
    using Misc;

    public class ProductViewModel : ItemViewModel
    {
        private readonly Product m_product;

        public ProductViewModel(StoredItem item) : base(item)
        {
            m_product = item.As<Product>();

            ProductParameters = ItemBase.FromParameters(m_product.Properties.Values);
            RuntimeParameters = ItemBase.FromParameters(m_product.RuntimeProperties.Values);
            DefaultParameters = ItemBase.FromParameters(m_product.DefaultProperties.Values);
        }

        public IEnumerable<ItemBase> ProductParameters { get; set; }
        public IEnumerable<ItemBase> RuntimeParameters { get; set; }
        public IEnumerable<ItemBase> DefaultParameters { get; set; }

        public override void UpdateModel()
        {
            // Stores the product object held since construction, so only edits applied to that
            // object are saved.
            StoredItem.UpdateData(m_product);
        }

        public void CopyToClipboard()
        {
            var builder = new StringBuilder();

            builder.AppendLine("Product properties: ");
            builder.AppendLine(m_product.Properties.ToString());

            builder.AppendLine("Runtime properties: ");
            builder.AppendLine(m_product.RuntimeProperties.ToString());

            // Each "; " separator becomes a newline so every property sits on its own line;
            // default properties are not included.
            System.Windows.Clipboard.SetText(builder.ToString().Replace("; ", System.Environment.NewLine));
        }
    }
}
