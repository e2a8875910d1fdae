/*
 * Declares the attached properties and bubbling routed events that link elements to drag-and-drop
 * handling, together with the static get, set, add and remove accessors that XAML and code use to
 * reach them. Attaching a DragHelper to an element makes that element the helper's DragRegion.
 * GetParentDragHelper then finds the nearest helper from any element by walking up the visual
 * tree. The boolean flags read false and the DragDropManager reads null until set. Nothing in this
 * class raises the five Helper* events; it registers them and lets handlers be added and removed.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Valvabex.UI.Controls
{
    public static class DragDropHelper
    {
        #region Properties

        /// <summary>
        /// Identify the AttachedProperty: DragHelper
        /// </summary>
        public static readonly DependencyProperty DragHelperProperty =
            DependencyProperty.RegisterAttached(
            "DragHelper",
            typeof(DragHelper),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata(OnDragHelperChanged));

        /// <summary>
        /// Identify the AttachedProperty: IsDragging
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.RegisterAttached(
            "IsDragging",
            typeof(bool),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Identify the AttachedProperty: IsDropTarget
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached(
            "IsDropTarget",
            typeof(bool),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Identify the AttachedProperty: DragDropManager
        /// </summary>
        public static readonly DependencyProperty DragDropManagerProperty =
             DependencyProperty.RegisterAttached(
             "DragDropManager",
             typeof(IDragDropManager),
             typeof(DragDropHelper),
             new FrameworkPropertyMetadata());

        /// <summary>
        /// Identify the AttachedProperty: IsDropDisabled
        /// </summary>
        public static readonly DependencyProperty IsDropDisabledProperty =
            DependencyProperty.RegisterAttached(
            "IsDropDisabled",
            typeof(bool),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Identify the AttachedProperty: IsDragEnabled
        /// </summary>
        public static readonly DependencyProperty IsDragEnabledProperty =
            DependencyProperty.RegisterAttached(
            "IsDragEnabled",
            typeof(bool),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Identify the AttachedProperty: IsInsertBeforePosition
        /// </summary>
        public static readonly DependencyProperty IsInsertBeforePositionProperty =
            DependencyProperty.RegisterAttached(
            "IsInsertBeforePosition",
            typeof(bool),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata(OnIsInsertBeforePositionChanged));

        /// <summary>
        /// Identify the AttachedProperty: IsInsertAfterPosition
        /// </summary>
        public static readonly DependencyProperty IsInsertAfterPositionProperty =
            DependencyProperty.RegisterAttached(
            "IsInsertAfterPosition",
            typeof(bool),
            typeof(DragDropHelper),
            new FrameworkPropertyMetadata(OnIsInsertAfterPositionChanged));

        #endregion

        #region Routed Events

        /// <summary>
        /// Bubbling means a handler on an ancestor, such as a list hosting the target item, also
        /// receives the event unless a deeper handler marks it handled.
        /// </summary>
        public static readonly RoutedEvent HelperDragOverEvent =
            EventManager.RegisterRoutedEvent(
            "HelperDragOver",
            RoutingStrategy.Bubble,
            typeof(HelperDragDropEventHandler),
            typeof(DragDropHelper));

        /// <summary>
        /// Like the other helper events, it bubbles from the element it is raised on and expects a
        /// HelperDragDropEventHandler delegate.
        /// </summary>
        public static readonly RoutedEvent HelperDragDropEvent =
            EventManager.RegisterRoutedEvent(
            "HelperDragDrop",
            RoutingStrategy.Bubble,
            typeof(HelperDragDropEventHandler),
            typeof(DragDropHelper));

        public static readonly RoutedEvent HelperDragLeaveEvent =
            EventManager.RegisterRoutedEvent(
            "HelperDragLeave",
            RoutingStrategy.Bubble,
            typeof(HelperDragDropEventHandler),
            typeof(DragDropHelper));

        /// <summary>
        /// The ended and started events are registered the same way, so a single handler on a
        /// container can follow a whole drag from start to finish.
        /// </summary>
        public static readonly RoutedEvent HelperDragEndedEvent =
            EventManager.RegisterRoutedEvent(
            "HelperDragEnded",
            RoutingStrategy.Bubble,
            typeof(HelperDragDropEventHandler),
            typeof(DragDropHelper));

        public static readonly RoutedEvent HelperDragStartedEvent =
            EventManager.RegisterRoutedEvent(
            "HelperDragStarted",
            RoutingStrategy.Bubble,
            typeof(HelperDragDropEventHandler),
            typeof(DragDropHelper));

        #endregion

        #region Setter/Getter

        #region DragHelper
        /// <summary>
        /// Returns null when no helper is attached directly to this element; ancestors are not
        /// searched here, which is what GetParentDragHelper adds.
        /// </summary>
        public static DragHelper GetDragHelper(DependencyObject element)
        {
            return (DragHelper)element.GetValue(DragHelperProperty);
        }

        public static void SetDragHelper(DependencyObject element, DragHelper value)
        {
            element.SetValue(DragHelperProperty, value);
        }

        #endregion

        /// <summary>
        /// Runs whenever the attached DragHelper on an element changes, including when it is
        /// cleared to null; setting the same instance again does not call it.
        /// </summary>
        private static void OnDragHelperChanged(
            DependencyObject element,
            DependencyPropertyChangedEventArgs e)
        {
            // The new helper's DragRegion becomes the element, or null when the element is not a
            // FrameworkElement.
            DragHelper helper = e.NewValue as DragHelper;
            if (helper != null)
            {
                helper.DragRegion = element as FrameworkElement;
            }

            // The old helper is detached after the new one is attached. A helper tracks only one
            // region, so attaching one helper to two elements and then clearing it from either
            // leaves its DragRegion null.
            helper = e.OldValue as DragHelper;
            if (helper != null)
            {
                helper.DragRegion = null;
            }
        }

        #region Parent Drag Helper

        /// <summary>
        /// Returns the helper on the element itself or on its nearest visual ancestor, or null if
        /// there is none. For example, with a helper on a ListBox and a call made on a TextBlock
        /// inside one of its items, the loop climbs through the item's containers until it reaches
        /// the ListBox and returns that helper. The element must not be null, since its value is
        /// read before any check.
        /// </summary>
        public static DragHelper GetParentDragHelper(DependencyObject element)
        {
            DragHelper helper = GetDragHelper(element);
            if (helper != null)
            {
                return helper;
            }

            // VisualTreeHelper.GetParent throws for objects that are not a Visual or Visual3D, so
            // it is only called for those.
            DependencyObject parent = (element is Visual || element is Visual3D)
                ? VisualTreeHelper.GetParent(element)
                : null;
            // The walk ends at the visual root, where GetParent returns null; an element not yet
            // placed in a visual tree therefore gets no ancestor's helper.
            while (parent != null)
            {
                helper = GetDragHelper(parent);
                if (helper != null)
                {
                    return helper;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// The boolean flags read false until set because their metadata gives no default. The
        /// GetX/SetX pairs follow the naming WPF needs to expose an attached property in XAML.
        /// </summary>
        public static bool GetIsDragging(DependencyObject d)
        {
            return (bool)d.GetValue(IsDraggingProperty);
        }

        public static void SetIsDragging(DependencyObject d, bool value)
        {
            d.SetValue(IsDraggingProperty, value);
        }

        public static bool GetIsDropTarget(DependencyObject element)
        {
            return (bool)element.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject element, bool value)
        {
            element.SetValue(IsDropTargetProperty, value);
        }

        /// <summary>
        /// Null until a manager is attached to this exact element; the metadata sets no Inherits
        /// option, so a manager on an ancestor is not seen here.
        /// </summary>
        public static IDragDropManager GetDragDropManager(DependencyObject element)
        {
            return (IDragDropManager)element.GetValue(DragDropManagerProperty);
        }

        public static void SetDragDropManager(DependencyObject element, IDragDropManager value)
        {
            element.SetValue(DragDropManagerProperty, value);
        }

        public static bool GetIsDropDisabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsDropDisabledProperty);
        }

        public static void SetIsDropDisabled(DependencyObject element, bool value)
        {
            element.SetValue(IsDropDisabledProperty, value);
        }

        public static bool GetIsDragEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsDragEnabledProperty);
        }

        public static void SetIsDragEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsDragEnabledProperty, value);
        }

        private static void OnIsInsertBeforePositionChanged(
            DependencyObject element,
            DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// The two insert-position flags are plain stored booleans; both can be true at once,
        /// because nothing here keeps them exclusive.
        /// </summary>
        public static bool GetIsInsertBeforePosition(DependencyObject element)
        {
            return (bool)element.GetValue(IsInsertBeforePositionProperty);
        }

        public static void SetIsInsertBeforePosition(DependencyObject element, bool value)
        {
            element.SetValue(IsInsertBeforePositionProperty, value);
        }

        private static void OnIsInsertAfterPositionChanged(
            DependencyObject element,
            DependencyPropertyChangedEventArgs e)
        { }

        public static bool GetIsInsertAfterPosition(DependencyObject element)
        {
            return (bool)element.GetValue(IsInsertAfterPositionProperty);
        }

        public static void SetIsInsertAfterPosition(DependencyObject element, bool value)
        {
            element.SetValue(IsInsertAfterPositionProperty, value);
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// The Add/Remove pairs follow the naming WPF needs to expose an attached event in XAML. A
        /// null element or one that is not a UIElement cannot hold routed-event handlers, so it is
        /// skipped without error.
        /// </summary>
        public static void AddHelperDragOverHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.AddHandler(HelperDragOverEvent, handler);
            }
        }

        /// <summary>
        /// Removal needs a delegate equal to the one that was added, meaning the same method and
        /// target; otherwise the handler stays attached.
        /// </summary>
        public static void RemoveHelperDragOverHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.RemoveHandler(HelperDragOverEvent, handler);
            }
        }

        /// <summary>
        /// Same pattern for HelperDragDrop: a handler added here also hears drops raised on any
        /// descendant, because the event bubbles up to this element.
        /// </summary>
        public static void AddHelperDragDropHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.AddHandler(HelperDragDropEvent, handler);
            }
        }

        public static void RemoveHelperDragDropHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.RemoveHandler(HelperDragDropEvent, handler);
            }
        }

        /// <summary>
        /// Same pattern for HelperDragLeave; an element that is not a UIElement is ignored, as in
        /// every accessor here.
        /// </summary>
        public static void AddHelperDragLeaveHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.AddHandler(HelperDragLeaveEvent, handler);
            }
        }

        public static void RemoveHelperDragLeaveHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.RemoveHandler(HelperDragLeaveEvent, handler);
            }
        }

        /// <summary>
        /// Same pattern for HelperDragEnded; adding the same handler twice registers it twice, so
        /// it runs twice per event.
        /// </summary>
        public static void AddHelperDragEndedHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.AddHandler(HelperDragEndedEvent, handler);
            }
        }

        public static void RemoveHelperDragEndedHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.RemoveHandler(HelperDragEndedEvent, handler);
            }
        }

        /// <summary>
        /// Same pattern for HelperDragStarted, with a handler on an ancestor receiving starts
        /// raised on any of its descendants.
        /// </summary>
        public static void AddHelperDragStartedHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.AddHandler(HelperDragStartedEvent, handler);
            }
        }

        /// <summary>
        /// Like every remover here, a null element or one that is not a UIElement makes this return
        /// without effect.
        /// </summary>
        public static void RemoveHelperDragStartedHandler(
            DependencyObject element,
            RoutedEventHandler handler)
        {
            UIElement target = element as UIElement;
            if (target != null)
            {
                target.RemoveHandler(HelperDragStartedEvent, handler);
            }
        }

        #endregion
    }
}
