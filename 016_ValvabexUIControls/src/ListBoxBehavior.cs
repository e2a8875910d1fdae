using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Attached behaviour: when ScrollOnNewItem is true on a ListBox, each added item is scrolled
    /// into view and selected.
    /// </summary>
    public class ListBoxBehavior
    {
        /// <summary>
        /// Holds the scroller for each loaded ListBox so its collection handler stays reachable;
        /// entries are never removed here.
        /// </summary>
        private static Dictionary<ListBox, ListBoxScroller> m_scrollMap = new Dictionary<ListBox, ListBoxScroller>();

        public static readonly DependencyProperty ScrollOnNewItemProperty =
            DependencyProperty.RegisterAttached("ScrollOnNewItem",
                typeof(bool),
                typeof(ListBoxBehavior),
                new UIPropertyMetadata(false, OnScrollOnNewItemChanged));

        public static bool GetScrollOnNewItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollOnNewItemProperty);
        }

        public static void SetScrollOnNewItem(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollOnNewItemProperty, value);
        }

        public static void OnScrollOnNewItemChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ListBox listBox = d as ListBox;
            if (listBox == null)
            {
                return;
            }
            // Re-setting the same value must not attach the Loaded and Unloaded handlers a second
            // time.
            bool oldValue = (bool)e.OldValue, newValue = (bool)e.NewValue;
            if (newValue == oldValue)
            {
                return;
            }
            if (newValue)
            {
                listBox.Loaded += ListBoxLoaded;
                listBox.Unloaded += ListBoxUnloaded;
            }
            else
            {
                listBox.Loaded -= ListBoxLoaded;
                listBox.Unloaded -= ListBoxUnloaded;
            }
        }

        private static void ListBoxUnloaded(object sender, RoutedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            listBox.Unloaded -= ListBoxUnloaded;
        }

        /// <summary>
        /// The scroller is created on the first Loaded only, because the handler unsubscribes
        /// itself; a later Loaded replaces nothing.
        /// </summary>
        private static void ListBoxLoaded(object sender, RoutedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            if (listBox.Items == null)
            {
                return;
            }
            listBox.Loaded -= ListBoxLoaded;

            m_scrollMap[listBox] = new ListBoxScroller(listBox);
        }

        private class ListBoxScroller
        {
            public ListBoxScroller(ListBox listBox)
            {
                ListBox = listBox;
                ((INotifyCollectionChanged)listBox.Items).CollectionChanged += CollectionChanged;
            }

            private ListBox ListBox { get; set; }

            /// <summary>
            /// Only the first of the added items is scrolled to and selected, so a multi-item add
            /// ends on its first item.
            /// </summary>
            private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    ListBox.ScrollIntoView(e.NewItems[0]);
                    ListBox.SelectedItem = e.NewItems[0];
                }
            }
        }
    }
}
