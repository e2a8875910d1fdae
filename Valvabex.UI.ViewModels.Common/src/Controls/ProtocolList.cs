/*
 * Editor list of protocol steps that reorders steps by drag and drop and accepts new ones, working
 * through a DragHelper found on an ancestor element. A left press over an item header arms
 * _canStartDrag, and a later mouse move calls TryStartDragDrop, which packages the step with its
 * ItemsSource list and starts a Move drag. Otherwise, when AllowDragScroll is set, touch pans the
 * template's ScrollViewer and mouse movement under capture scrolls it. While a drag hovers,
 * OnHelperDragOver picks a gap and flags the container beside it through InsertBeforeIndex or
 * InsertAfterIndex. OnHelperDragDrop then edits the ItemsSource IList at that gap, and
 * ClearDragDropState resets the flags, with _dragIndex and the two insert indices carrying state
 * from one drag event to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.Controls
{
    public class ProtocolList : Selector
    {
        /// <summary>
        /// Set by a press that lands on a draggable item header. It is cleared when the button is
        /// up, when a drag attempt fails after movement, while the mouse scrolls, and when a drag
        /// ends or drops.
        /// </summary>
        private bool _canStartDrag = false;

        /// <summary>
        /// Pointer position at the press, in list coordinates; mouse moves measure their travel
        /// from this point.
        /// </summary>
        private Point _scrollStartPoint;

        /// <summary>
        /// Scroll offsets at the press; captured-mouse scrolling adds the pointer's travel to
        /// these.
        /// </summary>
        private Point _scrollStartOffset;

        /// <summary>
        /// Template part named scrollViewer, null when the template has none; OnApplyTemplate and
        /// the press handler dereference it when AllowDragScroll is true.
        /// </summary>
        private ScrollViewer _scrollViewer;

        public static readonly DependencyProperty SelectedOperationProperty = DependencyProperty.Register("SelectedOperation", typeof(object), typeof(ProtocolList), new PropertyMetadata(OnSelectedOperationChanged));

        /// <summary>
        /// Set during drag-over to whether the list has no items, and only when the drop is
        /// allowed; ClearDragDropState sets it false.
        /// </summary>
        public static readonly DependencyProperty IsAddInidcatorOpenProperty = DependencyProperty.Register("IsAddInidcatorOpen", typeof(bool), typeof(ProtocolList), new PropertyMetadata(OnIsAddInidcatorOpenChanged));

        /// <summary>
        /// Read in OnApplyTemplate to turn on touch panning, and on every press to record the
        /// scroll start. Setting it after the template is applied does not add the manipulation
        /// handlers.
        /// </summary>
        public static readonly DependencyProperty AllowDragScrollProperty = DependencyProperty.Register("AllowDragScroll", typeof(bool), typeof(ProtocolList), new PropertyMetadata());

        /// <summary>
        /// Only its Height is used: OnHelperDragOver shifts an item's midpoint by half of it while
        /// that item shows the insert-after flag.
        /// </summary>
        public static readonly DependencyProperty DropIndicatorSizeProperty = DependencyProperty.Register("DropIndicatorSize", typeof(Size), typeof(ProtocolList), new PropertyMetadata());

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ProtocolList), new PropertyMetadata(OnIsReadOnlyChanged));

        public static readonly RoutedCommand RemoveOperation;

        /// <summary>
        /// Cached result of the DragHelper property.
        /// </summary>
        private DragHelper _dragHelper;

        static ProtocolList()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProtocolList), new FrameworkPropertyMetadata(typeof(ProtocolList)));
            // The command and its binding are registered for the class, so every ProtocolList
            // handles RemoveOperation raised inside it without per-instance setup.
            ProtocolList.RemoveOperation = new RoutedCommand("RemoveOperation", typeof(ProtocolList));
            CommandBinding item = new CommandBinding(ProtocolList.RemoveOperation, new ExecutedRoutedEventHandler(ProtocolList.ExecutedRemoveOperation), new CanExecuteRoutedEventHandler(ProtocolList.CanExecuteRemoveOperation));
            CommandManager.RegisterClassCommandBinding(typeof(ProtocolList), item);
        }

        public ProtocolList()
        {
            // The helper's drag events arrive as routed events, and these handlers make the list a
            // drop target.
            this.AddHandler(DragDropHelper.HelperDragOverEvent, new HelperDragDropEventHandler(OnHelperDragOver));
            this.AddHandler(DragDropHelper.HelperDragDropEvent, new HelperDragDropEventHandler(OnHelperDragDrop));
            this.AddHandler(DragDropHelper.HelperDragLeaveEvent, new HelperDragDropEventHandler(OnHelperDragLeave));
            // Drag ended and drag started pass handledEventsToo, so _canStartDrag, _dragIndex and
            // the selection reset even when an inner element has already marked the event handled.
            this.AddHandler(DragDropHelper.HelperDragEndedEvent, new HelperDragDropEventHandler(OnHelperDragEnded), true);
            this.AddHandler(DragDropHelper.HelperDragStartedEvent, new HelperDragDropEventHandler(OnHelperDragStarted), true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _scrollViewer = this.GetTemplateChild("scrollViewer") as ScrollViewer;
            if (AllowDragScroll)
            {
                // Lets touch pan the ScrollViewer in both directions. The handlers pass
                // handledEventsToo so they still run after the ScrollViewer has handled the
                // manipulation events.
                _scrollViewer.PanningMode = PanningMode.Both;
                this.AddHandler(ManipulationBoundaryFeedbackEvent, new RoutedEventHandler(ScrollViewer_Manipulation), true);
                this.AddHandler(ManipulationCompletedEvent, new RoutedEventHandler(ScrollViewer_Manipulation), true);
                this.AddHandler(ManipulationDeltaEvent, new RoutedEventHandler(ScrollViewer_Manipulation), true);
                this.AddHandler(ManipulationInertiaStartingEvent, new RoutedEventHandler(ScrollViewer_Manipulation), true);
                this.AddHandler(ManipulationStartedEvent, new RoutedEventHandler(ScrollViewer_Manipulation), true);
                this.AddHandler(ManipulationStartingEvent, new RoutedEventHandler(ScrollViewer_Manipulation), true);
            }
        }

        /// <summary>
        /// Sorts every manipulation event by argument type. Starting decides between an item drag
        /// and panning, boundary feedback flashes the list, and started and completed dim the list
        /// and restore it.
        /// </summary>
        private void ScrollViewer_Manipulation(object sender, RoutedEventArgs args)
        {
            if (args is ManipulationStartingEventArgs)
            {
                ManipulationStartingEventArgs manipulationStartingEventArgs = args as ManipulationStartingEventArgs;
                bool canStartDrag = false;
                if (manipulationStartingEventArgs.Manipulators != null && manipulationStartingEventArgs.Manipulators.FirstOrDefault() != null)
                {
                    // With a second finger the handler returns without touching the manipulation,
                    // so multi-finger gestures never start a drag.
                    if (manipulationStartingEventArgs.Manipulators.Count() > 1)
                    {
                        return;
                    }
                    Point position = manipulationStartingEventArgs.Manipulators.FirstOrDefault().GetPosition(this);
                    // A single touch may drag only when the helper is idle and the point is over
                    // an item header that is clear of command sources and combo-box items.
                    canStartDrag = (this.DragHelper != null && !this.DragHelper.IsDragging && this.CanDragItem(position, false));
                    if (!canStartDrag)
                    {
                        // When dragging is not allowed, a touch over a button or other command
                        // source marks the starting event handled; at any other point the
                        // manipulation goes ahead.
                        ICommandSource topmostVisual = CommonExtensions.GetTopmostVisual<ICommandSource>(this, position);
                        manipulationStartingEventArgs.Handled = (topmostVisual != null);
                    }
                }
                if (canStartDrag)
                {
                    // Cancelling the manipulation keeps the ScrollViewer from panning on this
                    // touch and leaves the armed flag for the mouse handlers.
                    this._canStartDrag = true;
                    manipulationStartingEventArgs.Cancel();
                    return;
                }
            }
            else if (args is ManipulationBoundaryFeedbackEventArgs)
            {
                // Handling the feedback keeps the window from bouncing at the scroll edge. The
                // list instead fades toward 0.1 opacity over 0.1 s, and FillBehavior.Stop returns
                // it to its base value, which is 0.8 during a pan.
                args.Handled = true;
                this.BeginAnimation(ProtocolList.OpacityProperty, new DoubleAnimation(0.1, new Duration(TimeSpan.FromSeconds(0.1)), FillBehavior.Stop));
                return;
            }
            else if (args is ManipulationStartedEventArgs)
            {
                // The list is dimmed while panning, and completion restores full opacity.
                this.Opacity = 0.8;
                return;
            }
            else if (args is ManipulationCompletedEventArgs)
            {
                this.Opacity = 1.0;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A press on a command source leaves the flag as it was.
            if (!(e.OriginalSource is ICommandSource))
            {
                this._canStartDrag = this.CanDragItem(e, false);
            }
            // The scroll start is recorded only when no drag is armed.
            if (!(_canStartDrag) && AllowDragScroll)
            {
                this._scrollStartPoint = e.GetPosition(this);
                this._scrollStartOffset.X = this._scrollViewer.HorizontalOffset;
                this._scrollStartOffset.Y = this._scrollViewer.VerticalOffset;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Without the left button, nothing is armed and no scrolling runs.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this._canStartDrag = false;
                return;
            }
            Point position = e.GetPosition(this);
            // The vector is start minus current, so the content follows the pointer. Example:
            // starting at (100, 200) and moving to (100, 190) gives (0, 10), which is past the
            // 4-pixel threshold; under capture, the list scrolls to the start offset plus 10.
            Vector vector = new Vector(this._scrollStartPoint.X - position.X, this._scrollStartPoint.Y - position.Y);
            bool cancelsPendingDrag = (Math.Abs(vector.X) > 4.0 || Math.Abs(vector.Y) > 4.0) && !base.IsMouseCaptured;
            // Past the threshold and without capture, an armed drag is tried. If it does not
            // start, the flag is cleared so later moves do not retry it.
            if (cancelsPendingDrag && this._canStartDrag)
            {
                cancelsPendingDrag = !this.TryStartDragDrop(e);
            }
            if (cancelsPendingDrag)
            {
                this._canStartDrag = false;
            }
            // Under capture a move is a scroll, never a drag.
            if (base.IsMouseCaptured)
            {
                this._scrollViewer.ScrollToHorizontalOffset(this._scrollStartOffset.X + vector.X);
                this._scrollViewer.ScrollToVerticalOffset(this._scrollStartOffset.Y + vector.Y);
                this._canStartDrag = false;
            }
            base.OnPreviewMouseMove(e);
            // A flag that survives is tried again after base handling, including for moves within
            // the threshold. Once a drag is running, TryStartDragDrop returns false because the
            // helper reports IsDragging.
            if (this._canStartDrag)
            {
                this.TryStartDragDrop(e);
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Ends captured scrolling by restoring the arrow cursor and releasing capture before
            // base handling.
            if (base.IsMouseCaptured)
            {
                base.Cursor = Cursors.Arrow;
                base.ReleaseMouseCapture();
            }
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Items that are already ProtocolItem instances act as their own containers; any other
        /// item gets a new ProtocolItem.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ProtocolItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ProtocolItem();
        }

        private static void OnSelectedOperationChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public object SelectedOperation
        {
            get
            {
                return base.GetValue(ProtocolList.SelectedOperationProperty);
            }
            set
            {
                base.SetValue(ProtocolList.SelectedOperationProperty, value);
            }
        }

        private static void OnIsAddInidcatorOpenChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsAddInidcatorOpen
        {
            get
            {
                return (bool)base.GetValue(ProtocolList.IsAddInidcatorOpenProperty);
            }
            set
            {
                base.SetValue(ProtocolList.IsAddInidcatorOpenProperty, value);
            }
        }

        public bool AllowDragScroll
        {
            get
            {
                return (bool)base.GetValue(ProtocolList.AllowDragScrollProperty);
            }
            set
            {
                base.SetValue(ProtocolList.AllowDragScrollProperty, value);
            }
        }

        public Size DropIndicatorSize
        {
            get { return (Size)GetValue(DropIndicatorSizeProperty); }
            set { SetValue(DropIndicatorSizeProperty, value); }
        }

        private static void OnIsReadOnlyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(ProtocolList.IsReadOnlyProperty);
            }
            set
            {
                base.SetValue(ProtocolList.IsReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// -1 means no position. Setting a new value moves the insert-after flag from the old
        /// index's container to the new one; for example, 2 to 5 clears item 2 and marks item 5.
        /// Setting the same value does nothing.
        /// </summary>
        protected int InsertAfterIndex
        {
            get
            {
                return this._insertAfterIndex;
            }
            set
            {
                if (this._insertAfterIndex != value)
                {
                    if (this._insertAfterIndex >= 0)
                    {
                        DragDropHelper.SetIsInsertAfterPosition(this.ItemContainerGenerator.ContainerFromIndex(this._insertAfterIndex) as ProtocolItem, false);
                    }
                    this._insertAfterIndex = value;
                    if (this._insertAfterIndex >= 0)
                    {
                        DragDropHelper.SetIsInsertAfterPosition(this.ItemContainerGenerator.ContainerFromIndex(this._insertAfterIndex) as ProtocolItem, true);
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as InsertAfterIndex, applied to the insert-before flag.
        /// </summary>
        protected int InsertBeforeIndex
        {
            get
            {
                return this._insertBeforeIndex;
            }
            set
            {
                if (this._insertBeforeIndex != value)
                {
                    if (this._insertBeforeIndex >= 0)
                    {
                        DragDropHelper.SetIsInsertBeforePosition(this.ItemContainerGenerator.ContainerFromIndex(this._insertBeforeIndex) as ProtocolItem, false);
                    }
                    this._insertBeforeIndex = value;
                    if (this._insertBeforeIndex >= 0)
                    {
                        DragDropHelper.SetIsInsertBeforePosition(this.ItemContainerGenerator.ContainerFromIndex(this._insertBeforeIndex) as ProtocolItem, true);
                    }
                }
            }
        }

        /// <summary>
        /// Null when ItemsSource is not an IList, and in that case drops change nothing.
        /// </summary>
        protected IList ItemsList
        {
            get
            {
                return this.ItemsSource as IList;
            }
        }

        /// <summary>
        /// Looked up from the ancestors on first use and cached once found; a null result is looked
        /// up again on the next read.
        /// </summary>
        protected DragHelper DragHelper
        {
            get
            {
                if (this._dragHelper == null)
                {
                    this._dragHelper = DragDropHelper.GetParentDragHelper(this);
                }
                return this._dragHelper;
            }
        }

        /// <summary>
        /// Runs after a step is inserted. A Copy, such as a new step from SourceList, is expanded;
        /// a Move gets back the expanded state that TryStartDragDrop stored in DragHelper.Data, and
        /// any Data other than a boxed true collapses it. Nothing happens when the step has no
        /// realized container.
        /// </summary>
        protected virtual void OnOperationDropped(IProtocolOperation operation, HelperDragDropEventArgs e)
        {
            ProtocolItem protocolItem = this.ItemContainerGenerator.ContainerFromItem(operation) as ProtocolItem;
            if (protocolItem != null)
            {
                if (e.SourceOperation == DragDropOperation.Copy)
                {
                    protocolItem.IsExpanded = true;
                }
                else
                {
                    DragHelper dragHelper = this.DragHelper;
                    protocolItem.IsExpanded = (dragHelper != null && dragHelper.Data != null && (dragHelper.Data is bool && (bool)dragHelper.Data));
                }
                protocolItem.BringIntoView();
            }
        }

        /// <summary>
        /// Converts the event to a list-relative point and forwards false as the flag, so the
        /// command-source and combo-box checks always apply on this path.
        /// </summary>
        private bool CanDragItem(InputEventArgs e, bool ignoreCommandOnTheHeader = false)
        {
            Point position = CommonExtensions.GetPosition(this, e);
            return this.CanDragItem(position, false);
        }

        /// <summary>
        /// A point is draggable only over both a ProtocolItem and a ProtocolItemHeader. Unless the
        /// flag is set, a command source or a combo-box item under the point blocks the drag, so
        /// those controls keep their presses.
        /// </summary>
        private bool CanDragItem(Point p, bool ignoreCommandOnTheHeader = false)
        {
            if (CommonExtensions.GetTopmostVisual<ProtocolItem>(this, p) == null)
            {
                return false;
            }
            if (CommonExtensions.GetTopmostVisual<ProtocolItemHeader>(this, p) == null)
            {
                return false;
            }
            if (!ignoreCommandOnTheHeader)
            {
                if (CommonExtensions.GetTopmostVisual<ICommandSource>(this, p) != null)
                {
                    return false;
                }
                if (CommonExtensions.GetTopmostVisual<ComboBoxItem>(this, p) != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a Move drag of the step under the pointer and returns whether the helper is now
        /// dragging.
        /// </summary>
        private bool TryStartDragDrop(InputEventArgs e)
        {
            Point position = CommonExtensions.GetPosition(this, e);
            ProtocolItem topmostVisual = CommonExtensions.GetTopmostVisual<ProtocolItem>(this, position);
            if (topmostVisual == null)
            {
                return false;
            }
            FrameworkElement visual = e.OriginalSource as FrameworkElement;
            if (visual != null)
            {
                // Hit-tests again from the element that raised the event, so a combo-box item
                // found from there also blocks the drag.
                ComboBoxItem comboBoxItem = CommonExtensions.GetTopmostVisual<ComboBoxItem>(visual, CommonExtensions.GetPosition(visual, e));
                if (comboBoxItem != null)
                {
                    return false;
                }
            }
            DragHelper dragHelper = this.DragHelper;
            if (dragHelper == null || dragHelper.IsDragging)
            {
                return false;
            }
            IProtocolOperation protocolOperation = topmostVisual.DataContext as IProtocolOperation;
            // Only a step held directly in this list's Items can be dragged from here; otherwise
            // the method returns false.
            bool isOwnItem = this.Items.Contains(protocolOperation);
            if (isOwnItem)
            {
                position = CommonExtensions.GetPosition(topmostVisual, e);
                // The drag data carries this list's ItemsSource as the source list, which the drop
                // target removes the step from on a Move.
                OperationDataObject operationData = new OperationDataObject(this.ItemsSource as IList, protocolOperation);
                DataObject data = new DataObject(typeof(OperationDataObject), operationData);
                // Kept so that drag-over can suppress the gaps next to the dragged step.
                this._dragIndex = this.ItemContainerGenerator.IndexFromContainer(topmostVisual);
                // The expanded state rides in Data until OnOperationDropped restores it.
                dragHelper.Data = topmostVisual.IsExpanded;
                // The item's first Panel is passed to StartDrag together with the container.
                FrameworkElement firstChild = CommonExtensions.GetFirstChild<Panel>(topmostVisual, true);
                dragHelper.StartDrag(firstChild, topmostVisual, position, data, DragDropOperation.Move);
                return dragHelper.IsDragging;
            }
            return false;
        }

        /// <summary>
        /// Clears both insert flags on every realized container, then resets the indices through
        /// the fields. The setters are bypassed, so the loop is what removes the flags.
        /// </summary>
        private void ClearDragDropState()
        {
            foreach (object item in this.Items)
            {
                ProtocolItem protocolItem = this.ItemContainerGenerator.ContainerFromItem(item) as ProtocolItem;
                if (protocolItem != null)
                {
                    DragDropHelper.SetIsInsertBeforePosition(protocolItem, false);
                    DragDropHelper.SetIsInsertAfterPosition(protocolItem, false);
                }
            }
            this._insertAfterIndex = (this._insertBeforeIndex = -1);
            this.IsAddInidcatorOpen = false;
        }

        private void OnHelperDragEnded(object sender, HelperDragDropEventArgs e)
        {
            // Only an aborted drag clears the indicators here; a completed drop clears them in
            // OnHelperDragDrop.
            if (e.IsAborted)
            {
                this.ClearDragDropState();
            }
            this._canStartDrag = false;
            this._dragIndex = -1;
        }

        private void OnHelperDragStarted(object sender, HelperDragDropEventArgs e)
        {
            // Selection is cleared because drag-over reuses SelectedIndex to mark the hovered
            // item.
            base.SelectedItem = null;
        }

        private void OnHelperDragLeave(object sender, HelperDragDropEventArgs e)
        {
            base.SelectedItem = null;
            this.ClearDragDropState();
            // Marked handled only in the list that raised the event, so an enclosing list's
            // handler does not also run for it.
            e.Handled = (this == e.OriginalSource);
        }

        private void OnHelperDragOver(object sender, HelperDragDropEventArgs e)
        {
            // The target operation starts as the source's and is changed to None below when the
            // drop is refused.
            e.TargetOperation = e.SourceOperation;
            e.Handled = (this == e.OriginalSource);
            ProtocolItem protocolItem = null;
            int afterIndex = -1;
            int beforeIndex = -1;
            double nearestAfterOffset = double.NegativeInfinity;
            double nearestBeforeOffset = double.PositiveInfinity;
            // SelectedIndex holds the item hovered on the previous pass, and is -1 at the start of
            // a drag.
            int startIndex = this.SelectedIndex;
            bool canDrop;
            // The index list is rebuilt only when the item count changes; otherwise the previous
            // list is re-sorted.
            if (this._itemsIndexList.Count != this.Items.Count)
            {
                this._itemsIndexList.Clear();
                for(int i = 0; i < this.Items.Count; i++)
                {
                    this._itemsIndexList.Add(i);
                }
            }
            // Scan order is by distance from the last hovered item, so the loop usually stops
            // early. With startIndex 3 and six items, the order is 3, then 2 and 4, then 1 and 5,
            // then 0, and ties have no fixed order; with -1, the order is 0, 1, 2 and so on.
            this._itemsIndexList.Sort((int i1, int i2) => {
                return Math.Abs(startIndex - i1) - Math.Abs(startIndex - i2);
            });
            foreach (int i in this._itemsIndexList)
            {
                protocolItem = (this.ItemContainerGenerator.ContainerFromIndex(i) as ProtocolItem);
                Point position = e.GetPosition(protocolItem);
                double midpointY = protocolItem.RenderSize.Height / 2.0;
                // An item that shows the insert-after flag has its midpoint raised by half the
                // indicator height, but only when the midpoint exceeds that height. Example: item
                // height 60 and indicator height 20 turn a midpoint of 30 into 20.
                if (DragDropHelper.GetIsInsertAfterPosition(protocolItem))
                {
                    if (midpointY > this.DropIndicatorSize.Height)
                    {
                        midpointY -= this.DropIndicatorSize.Height / 2.0;
                    }
                }
                // A negative offset means the pointer is below the midpoint, making this item a
                // candidate to insert after; zero or positive means above it, a candidate to
                // insert before. The nearest candidate of each kind is kept.
                double offsetFromMidpoint = midpointY - position.Y;
                if (offsetFromMidpoint < 0.0 && offsetFromMidpoint > nearestAfterOffset)
                {
                    nearestAfterOffset = offsetFromMidpoint;
                    afterIndex = i;
                }
                if (offsetFromMidpoint >= 0.0 && offsetFromMidpoint < nearestBeforeOffset)
                {
                    nearestBeforeOffset = offsetFromMidpoint;
                    beforeIndex = i;
                }
                // Within the midpoint distance the pointer is on this item, so it becomes the
                // hovered item and the scan stops. Example: height 40 and pointer at y 30 give
                // offset -10, an after candidate, and |-10| < 20 ends the loop.
                if (Math.Abs(offsetFromMidpoint) < midpointY)
                {
                    base.SelectedIndex = i;
                    protocolItem.BringIntoView();
                    break;
                }
            }
            canDrop = true;
            // Acceptance is checked only in the list that raised the event, and only when its
            // DataContext is a container step; otherwise the drop is allowed.
            if (e.Handled)
            {
                IProtocolOperation protocolOperation = this.DataContext as IProtocolOperation;
                OperationDataObject operationDataObject = e.Data.GetData(typeof(OperationDataObject)) as OperationDataObject;
                if (protocolOperation != null && protocolOperation.IsContainer)
                {
                    canDrop = protocolOperation.CanAccept(operationDataObject.ProtocolOperation);
                }
            }
            if (canDrop)
            {
                this.IsAddInidcatorOpen = (this.Items.Count == 0);
            }
            else
            {
                // A refused drop shows no position and reports None.
                afterIndex = (beforeIndex = -1);
                e.TargetOperation = DragDropOperation.None;
            }
            // When this list's own step is being dragged, gaps that would leave it where it is are
            // removed. Example, dragging item 2: after 2 or before 2 clears both indices, while
            // before 3 and after 1 are each cleared on their own.
            if (this._dragIndex > -1)
            {
                if (afterIndex == this._dragIndex || beforeIndex == this._dragIndex)
                {
                    afterIndex = (beforeIndex = -1);
                }
                if (beforeIndex - 1 == this._dragIndex)
                {
                    beforeIndex = -1;
                }
                if (afterIndex + 1 == this._dragIndex)
                {
                    afterIndex = -1;
                }
            }
            // Before takes precedence: the after flag shows only when no before position was
            // found.
            this.InsertBeforeIndex = beforeIndex;
            if (beforeIndex < 0)
            {
                this.InsertAfterIndex = afterIndex;
            }
            else
            {
                this.InsertAfterIndex = -1;
            }
        }

        private void OnHelperDragDrop(object sender, HelperDragDropEventArgs e)
        {
            IList itemsList = this.ItemsList;
            // The drop goes ahead only into an IList source, and only when the list is empty or
            // drag-over chose a position.
            if (e.Data != null && itemsList != null && (itemsList.Count == 0 || this.InsertAfterIndex >= 0 || this.InsertBeforeIndex >= 0))
            {
                OperationDataObject operationDataObject = e.Data.GetData(typeof(OperationDataObject)) as OperationDataObject;
                IProtocolOperation protocolOperation = this.DataContext as IProtocolOperation;
                // A list whose DataContext is not a step takes anything; otherwise the step
                // decides.
                bool canAccept = protocolOperation == null || (protocolOperation != null && protocolOperation.CanAccept(operationDataObject.ProtocolOperation));
                if (canAccept)
                {
                    // A Move removes the step from its source list, which may be this list or
                    // another one; Copy data carries no source list.
                    if (operationDataObject.SourceList != null && e.SourceOperation == DragDropOperation.Move)
                    {
                        // The index is read before removal. Removing a step that sat ahead of the
                        // insert-after or insert-before position shifts that position down by one. Example: moving
                        // item 1 after item 3 changes the after index to 2, and the step is
                        // inserted at 3.
                        int draggedIndex = itemsList.IndexOf(operationDataObject.ProtocolOperation);
                        operationDataObject.SourceList.Remove(operationDataObject.ProtocolOperation);
                        // IndexOf gives -1 for a step from another list, so no index shifts. The
                        // fields are changed directly, so the flags stay on their old containers
                        // until ClearDragDropState runs.
                        if (draggedIndex >= 0 && draggedIndex < this._insertAfterIndex)
                        {
                            this._insertAfterIndex--;
                        }
                        if (draggedIndex >= 0 && draggedIndex < this._insertBeforeIndex)
                        {
                            this._insertBeforeIndex--;
                        }
                    }
                    // An empty list appends the step; otherwise the step goes in at the after
                    // index plus one, or at the before index.
                    if (itemsList.Count == 0)
                    {
                        itemsList.Add(operationDataObject.ProtocolOperation);
                    }
                    else if (this.InsertAfterIndex >= 0)
                    {
                        itemsList.Insert(this.InsertAfterIndex + 1, operationDataObject.ProtocolOperation);
                    }
                    else if (this.InsertBeforeIndex >= 0)
                    {
                        itemsList.Insert(this.InsertBeforeIndex, operationDataObject.ProtocolOperation);
                    }
                    this.OnOperationDropped(operationDataObject.ProtocolOperation, e);
                }
            }
            // Cleanup runs whether or not anything was inserted, and the index list is emptied so
            // the next drag rebuilds it.
            this.ClearDragDropState();
            this._canStartDrag = false;
            this._dragIndex = -1;
            e.Handled = (this == e.OriginalSource);
            base.SelectedItem = null;
            this._itemsIndexList.Clear();
        }

        /// <summary>
        /// Removes the command parameter from ItemsSource; a null parameter or a source that is not
        /// an IList does nothing.
        /// </summary>
        private static void ExecutedRemoveOperation(object sender, ExecutedRoutedEventArgs e)
        {
            ProtocolList protocolList = sender as ProtocolList;
            if (protocolList != null && e.Parameter != null)
            {
                IList list = protocolList.ItemsSource as IList;
                if (list != null)
                {
                    list.Remove(e.Parameter);
                }
            }
        }

        private static void CanExecuteRemoveOperation(object sender, CanExecuteRoutedEventArgs e)
        {
            ProtocolList protocolList = sender as ProtocolList;
            // Availability follows IsEnabled only.
            e.CanExecute = (protocolList != null && protocolList.IsEnabled);
        }

        /// <summary>
        /// Index of this list's own step being dragged; -1 when the drag came from elsewhere or no
        /// drag is running.
        /// </summary>
        private int _dragIndex = -1;

        /// <summary>
        /// -1 when no insert-before position is shown; the same holds for the insert-after field
        /// below.
        /// </summary>
        private int _insertBeforeIndex = -1;

        private int _insertAfterIndex = -1;

        /// <summary>
        /// Reusable scan order for OnHelperDragOver, holding item indices sorted on each pass.
        /// </summary>
        private List<int> _itemsIndexList = new List<int>();
    }
}
