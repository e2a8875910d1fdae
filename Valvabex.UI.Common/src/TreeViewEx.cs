/*
 * Extends a TreeView so that its selection can be both read and set through the SelectedTreeNode
 * dependency property. A selection made in the tree is copied into SelectedTreeNode. Setting
 * SelectedTreeNode runs a callback that finds the item's TreeViewItem container, selects it and
 * scrolls it into view. A container may not exist yet when the property is set, so MeasureOverride
 * tries the selection again on each layout pass while the two values differ.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Common
{
    public class TreeViewEx : TreeView
    {
        public static readonly DependencyProperty SelectedTreeNodeProperty =
       DependencyProperty.Register("SelectedTreeNode", typeof(object),
         typeof(TreeViewEx), new PropertyMetadata(0, OnSelectedTreeNodeChanged));

        public TreeViewEx()
        { }

        protected override Size MeasureOverride(Size constraint)
        {
            // This is a reference comparison. A node set before its container was generated gets
            // selected on a later measure pass.
            if (SelectedTreeNode != SelectedItem)
            {
                SelectNode(SelectedTreeNode, true);
            }
            return base.MeasureOverride(constraint);
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // Writing the property raises OnSelectedTreeNodeChanged, which selects the item that
            // is already selected.
            SelectedTreeNode = e.NewValue;
        }

        private static void OnSelectedTreeNodeChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            var tree = target as TreeViewEx;
            tree.SelectNode(e.NewValue, true);
        }

        public object SelectedTreeNode
        {
            get { return (object)GetValue(SelectedTreeNodeProperty); }
            set { SetValue(SelectedTreeNodeProperty, value); }
        }

        protected virtual void SelectNode(object item, bool isSelected)
        {
            if (item == null)
                return;

            var itemContainer = GetContainer(item, Items, ItemContainerGenerator);

            // The item is not in the tree, or its container has not been generated yet, so nothing
            // changes here.
            if (itemContainer == null)
                return;

            itemContainer.IsSelected = isSelected;
            itemContainer.BringIntoView();
        }

        private static void ClearTreeViewItemsControlSelection(
            ItemCollection ic, ItemContainerGenerator icg)
        {
            if (ic != null && icg != null)
                for (int i = 0; i < ic.Count; i++)
                {
                    // ContainerFromIndex yields null for items that have no generated container,
                    // and those branches are skipped.
                    var tvi = icg.ContainerFromIndex(i) as TreeViewItem;

                    if (tvi != null)
                    {
                        ClearTreeViewItemsControlSelection(tvi.Items, tvi.ItemContainerGenerator);
                        tvi.IsSelected = false;
                    }
                }
        }

        private TreeViewItem GetContainer(object item, ItemCollection items,
           ItemContainerGenerator itemContainerGenerator)
        {
            if (item == null)
                return null;

            // The direct lookup only finds containers owned by this level's generator.
            var tvi = itemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

            if (tvi != null)
                return tvi;

            // If that fails, the search goes depth-first through each generated child container
            // and returns the first match.
            foreach (var i in items)
            {
                tvi = itemContainerGenerator.ContainerFromItem(i) as TreeViewItem;

                if (tvi != null)
                {
                    var container = GetContainer(item, tvi.Items, tvi.ItemContainerGenerator);
                    if (container != null)
                        return container;
                }
            }
            return null;
        }
    }
}
