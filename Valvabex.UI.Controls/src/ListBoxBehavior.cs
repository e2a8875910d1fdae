/*
 * Makes a ListBox scroll to and select each item added to its Items while the ScrollOnNewItem
 * attached property is true. Turning the property on hooks Loaded and Unloaded. Loaded creates a
 * scroller that listens for collection changes, and Unloaded detaches it and re-arms Loaded so the
 * behaviour resumes when the list box is shown again. Turning the property off unhooks both events
 * and detaches any scroller.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    public class ListBoxBehavior
    {
        /// <summary>
        /// Holds the scroller for each loaded ListBox so its collection handler stays reachable;
        /// entries are removed when the ListBox unloads or the behaviour is switched off.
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
            // Targets that are not a ListBox are ignored.
            if (listBox == null)
            {
                return;
            }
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
                // Turning the property off while the list box is loaded also detaches the current
                // scroller, so no collection handler stays attached.
                listBox.Loaded -= ListBoxLoaded;
                listBox.Unloaded -= ListBoxUnloaded;
                RemoveScroller(listBox);
            }
        }

        private static void RemoveScroller(ListBox listBox)
        {
            ListBoxScroller scroller;
            if (m_scrollMap.TryGetValue(listBox, out scroller))
            {
                scroller.Detach();
                m_scrollMap.Remove(listBox);
            }
        }

        private static void ListBoxUnloaded(object sender, RoutedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            // Unsubscribing before subscribing means each handler is attached once, however often
            // the list box is loaded and unloaded.
            listBox.Unloaded -= ListBoxUnloaded;
            RemoveScroller(listBox);
            listBox.Loaded -= ListBoxLoaded;
            listBox.Loaded += ListBoxLoaded;
        }

        /// <summary>
        /// The scroller is created on Loaded; the handler unsubscribes itself until the next
        /// Unloaded subscribes it again.
        /// </summary>
        private static void ListBoxLoaded(object sender, RoutedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            // When Items is null the Loaded handler stays attached, so a later Loaded event
            // retries.
            if (listBox.Items == null)
            {
                return;
            }
            listBox.Loaded -= ListBoxLoaded;
            listBox.Unloaded -= ListBoxUnloaded;
            listBox.Unloaded += ListBoxUnloaded;

            // The indexer replaces any entry already stored for this list box.
            m_scrollMap[listBox] = new ListBoxScroller(listBox);
        }

        /// <summary>
        /// Subscribes to the ItemCollection's change notifications in its constructor and
        /// unsubscribes in Detach, so the two calls pair up for the same list box.
        /// </summary>
        private class ListBoxScroller
        {
            public ListBoxScroller(ListBox listBox)
            {
                ListBox = listBox;
                ((INotifyCollectionChanged)listBox.Items).CollectionChanged += CollectionChanged;
            }

            private ListBox ListBox { get; set; }

            public void Detach()
            {
                ((INotifyCollectionChanged)ListBox.Items).CollectionChanged -= CollectionChanged;
            }

            private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Only additions trigger a reaction, and only the first new item is scrolled to
                // and selected, even when one notification adds several.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    ListBox.ScrollIntoView(e.NewItems[0]);
                    ListBox.SelectedItem = e.NewItems[0];
                }
            }
        }
    }
}
