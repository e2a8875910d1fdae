/*
 * Container for one protocol step inside a ProtocolList: a header-and-content control whose state
 * lives in dependency properties, so templates and bindings can drive it. Every property-changed
 * callback has an empty body, so a new value takes effect only through whatever binds to it; the
 * class itself runs no logic when a value changes. ProtocolList creates one of these per step,
 * sets IsExpanded after a drop and reads it when a drag starts, and DragDropHelper marks these
 * containers with the insert-before and insert-after flags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.Controls
{
    public class ProtocolItem : HeaderedContentControl
    {
        /// <summary>
        /// The metadata carries only a callback, so the default is the type default: false here and
        /// for the other bool properties, null for ItemsSource.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ProtocolItem), new PropertyMetadata(OnIsSelectedChanged));

        public static readonly DependencyProperty IsContainerProperty = DependencyProperty.Register("IsContainer", typeof(bool), typeof(ProtocolItem), new PropertyMetadata(OnIsContainerChanged));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ProtocolItem), new PropertyMetadata(OnIsExpandedChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ProtocolItem), new PropertyMetadata(OnItemsSourceChanged));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ProtocolItem), new PropertyMetadata(OnIsReadOnlyChanged));

        static ProtocolItem()
        {
            // Points the default style key at this type, so the theme style for ProtocolItem is
            // applied rather than the HeaderedContentControl style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProtocolItem), new FrameworkPropertyMetadata(typeof(ProtocolItem)));
        }

        private static void OnIsSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(ProtocolItem.IsSelectedProperty);
            }
            set
            {
                SetValue(ProtocolItem.IsSelectedProperty, value);
            }
        }

        private static void OnIsContainerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsContainer
        {
            get
            {
                return (bool)base.GetValue(ProtocolItem.IsContainerProperty);
            }
            set
            {
                base.SetValue(ProtocolItem.IsContainerProperty, value);
            }
        }

        private static void OnIsExpandedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ProtocolList.TryStartDragDrop stores this value when a step is picked up.
        /// OnOperationDropped restores it on the moved container, or sets it true for a copied
        /// step.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return (bool)base.GetValue(ProtocolItem.IsExpandedProperty);
            }
            set
            {
                base.SetValue(ProtocolItem.IsExpandedProperty, value);
            }
        }

        private static void OnItemsSourceChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Typed as a plain IEnumerable, and nothing in this class reads it.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)base.GetValue(ProtocolItem.ItemsSourceProperty);
            }
            set
            {
                base.SetValue(ProtocolItem.ItemsSourceProperty, value);
            }
        }

        private static void OnIsReadOnlyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(ProtocolItem.IsReadOnlyProperty);
            }
            set
            {
                base.SetValue(ProtocolItem.IsReadOnlyProperty, value);
            }
        }
    }
}
