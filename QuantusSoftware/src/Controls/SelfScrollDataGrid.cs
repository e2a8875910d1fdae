/*
 * Extends the WPF DataGrid so that whenever items are added to its bound collection, the first
 * newly added item is scrolled into view.
 */
using System.Collections.Specialized;
using System.Media;
using System.Windows.Controls;

namespace Valvabex.Instruments.DataLogger.Controls
{
    class SelfScrollDataGrid : DataGrid
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                this.ScrollIntoView(e.NewItems[0]);
            }
        }
    }
}
