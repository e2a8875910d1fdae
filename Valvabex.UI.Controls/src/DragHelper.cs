using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Drives one drag at a time over DragRegion: it hooks mouse, touch and key events there, shows
    /// a DragAdorner preview, tracks the drop target under the pointer and raises the helper routed
    /// events, mirroring each one to DragDropManager when that is set.
    /// </summary>
    public class DragHelper
    {
        /// <summary>
        /// Layer of DragRegion that holds _dragAdorner; StopDrag removes the adorner from this same
        /// layer.
        /// </summary>
        private AdornerLayer _adornerLayer;
        private DragAdorner _dragAdorner;
        /// <summary>
        /// Pointer position passed to StartDrag; every move measures the adorner offset from it.
        /// </summary>
        private Point _startPosition;
        private FrameworkElement _dragRegion;
        private FrameworkElement _dropTarget;
        private UIElement _dragContainer;
        /// <summary>
        /// Most recent input event, so that events raised outside an input handler, such as leave
        /// and end, can still report a position.
        /// </summary>
        private InputEventArgs _inputEventArgs;
        /// <summary>
        /// Built lazily by GetDropTargets and emptied when a drag starts or stops and when
        /// DragRegion changes, so a new drag sees targets that appeared since the last one.
        /// </summary>
        private List<DependencyObject> _dropTargetsCache;
        /// <summary>
        /// Adorner offset at the last drop target hit test; moves below the threshold in
        /// OnMouseOrTouchMove do not test again.
        /// </summary>
        private Point _adornerDelta;
        /// <summary>
        /// Set on each button or touch down, and cleared by AbortDrag, so an aborted drag cannot
        /// restart until the next press.
        /// </summary>
        private Boolean _dragEnabled;

        /// <summary>
        /// Gets or sets the DragRegion.
        /// </summary>
        /// <value>
        /// The drag region.
        /// </value>
        public FrameworkElement DragRegion
        {
            get { return _dragRegion; }
            set
            {
                // Handlers move from the old region to the new one only when the reference really
                // changes, so setting the same region twice does not add duplicate handlers.
                if (_dragRegion != value)
                {
                    var oldRegion = _dragRegion;
                    _dragRegion = value;
                    OnDragRegionChanged(oldRegion);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use topmost drop region].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use topmost drop region]; otherwise, <c>false</c>.
        /// </value>
        public Boolean UseTopmostDropRegion { get; set; }

        /// <summary>
        /// Gets the DropRegion. The container that contains all drop targets.
        /// </summary>
        /// <value>
        /// The drop region.
        /// </value>
        protected FrameworkElement DropRegion
        {
            get
            {
                // Walks up to the visual root so that drop targets outside DragRegion, elsewhere
                // in the same window, are found too.
                if (UseTopmostDropRegion)
                    return DragRegion.GetVisualParent(p => VisualTreeHelper.GetParent(p) == null) as FrameworkElement;
                else
                    return DragRegion;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dragging.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is dragging; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsDragging { get; protected set; }

        /// <summary>
        /// Gets or sets the DropTarget.
        /// </summary>
        /// <value>
        /// The drop target.
        /// </value>
        public FrameworkElement DropTarget
        {
            get { return _dropTarget; }
            protected set
            {
                // A change of target raises leave on the old target; setting the same target again
                // raises nothing.
                if (value != _dropTarget)
                {
                    var oldTarget = _dropTarget;
                    _dropTarget = value;
                    OnDropTargetChanged(oldTarget);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public Object Data { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is automatic drag enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is automatic drag enabled; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsAutoDragEnabled { get; set; }

        /// <summary>
        /// Gets or sets the drag drop manager.
        /// </summary>
        /// <value>
        /// The drag drop manager.
        /// </value>
        protected IDragDropManager DragDropManager { get; set; }

        /// <summary>
        /// Gets or sets the drag data object.
        /// </summary>
        /// <value>
        /// The drag drop data.
        /// </value>
        private DataObject DragDropData { get; set; }

        /// <summary>
        /// Gets or sets the allowed drag and drop effects.
        /// </summary>
        /// <value>
        /// The effects.
        /// </value>
        private DragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets or sets the source operation.
        /// </summary>
        /// <value>
        /// The source operation.
        /// </value>
        private DragDropOperation SourceOperation { get; set; }

        /// <summary>
        /// When changing the DragRegion two calls are performed which might lead to unexpected behaviour.
        /// This flag is used to prevent those issues.
        /// </summary>
        /// <value>
        ///   <c>true</c> if an abort was requested; otherwise, <c>false</c>.
        /// </value>
        private Boolean AbortRequested { get; set; }

        /// <summary>
        /// Starts the drag.
        /// </summary>
        /// <param name="dragElement">The drag element.</param>
        /// <param name="dragContainer">The drag container.</param>
        /// <param name="pointer">The pointer.</param>
        /// <param name="data">The data.</param>
        public void StartDrag(UIElement dragElement, UIElement dragContainer, Point pointer, DataObject data, DragDropOperation operation)
        {
            // abort if we're already in the process of aborting
            if (AbortRequested || _dragEnabled == false)
                return;

            // Clicks are turned off by TouchMonitorBehavior, so the gesture is treated as
            // cancelled and the drag ends as aborted.
            if (TouchMonitorBehavior.IsClickEnabled == false)
            {
                AbortDrag();
                return;
            }

            _startPosition = pointer;
            _dragContainer = dragContainer;

            // make sure drag element is fully rendered
            dragElement.UpdateLayout();

            // create the adorner layer
            _adornerLayer = AdornerLayer.GetAdornerLayer(DragRegion);
            // The preview is drawn over dragElement, offset 40 units on the second axis.
            _dragAdorner = new DragAdorner(dragElement, 0d, 40d);
            _adornerLayer.Add(_dragAdorner);

            // enable MVVM support if a drag drop manager is defined
            if (DragDropManager != null)
                DragDropHelper.SetDragDropManager(_dragAdorner.GetFirstChild<DragContainer>(true), DragDropManager);

            DragDropData = data;
            SourceOperation = operation;

            // mark source and drag container as dragging
            DragDropHelper.SetIsDragging(_dragAdorner.AdornedElement, true);
            // Both the adorned element and the container are flagged, so styles can react to
            // either; StopDrag clears both flags.
            DragDropHelper.SetIsDragging(_dragContainer, true);

            // capture mouse
            DragRegion.CaptureMouse();

            // raise event, start drag
            var dragEvent = new HelperDragDropEventArgs(DragDropData, _inputEventArgs);
            // The start event is raised before IsDragging is set, so handlers of it still see
            // IsDragging as false.
            dragEvent.RoutedEvent = DragDropHelper.HelperDragStartedEvent;
            dragEvent.Effects = Effects;
            _dragAdorner.AdornedElement.RaiseEvent(dragEvent);

            // The target list is rebuilt for this drag and then cached until it ends.
            ClearDropTargetsCache();
            GetDropTargets();

            // init adorner delta
            _adornerDelta = new Point();

            // set state to dragging
            IsDragging = true;

            // forward information to the drag drop manager
            if (DragDropManager != null)
                DragDropManager.OnDragDropEvent(null, dragEvent);
        }

        /// <summary>
        /// Stops the drag.
        /// </summary>
        /// <param name="isAborted">if set to <c>true</c> [is aborted].</param>
        public void StopDrag(bool isAborted)
        {
            // abort if we're already in the process of aborting
            if (AbortRequested)
                return;
            // Guards against re-entry: releasing capture and raising events below can cause
            // further calls to StopDrag, which return at the check above.
            AbortRequested = true;

            if (IsDragging)
            {
                IsDragging = false;

                // release mouse
                DragRegion.ReleaseMouseCapture();

                // raise event, stop drag
                var dragEvent = new HelperDragDropEventArgs(DragDropData, _inputEventArgs);
                dragEvent.RoutedEvent = DragDropHelper.HelperDragEndedEvent;
                dragEvent.Effects = Effects;
                dragEvent.IsAborted = isAborted;
                // If the adorner is already gone, this returns before AbortRequested is reset, so
                // StartDrag and StopDrag ignore later calls.
                if (_dragAdorner == null)
                    return;

                // raise events for source and target (if any)
                _dragAdorner.AdornedElement.RaiseEvent(dragEvent);
                // The end event goes to the target still stored in _dropTarget; after a drop
                // OnMouseOrTouchUp has set it to null, so only the source gets it.
                if (_dropTarget != null)
                    _dropTarget.RaiseEvent(dragEvent);

                // forward information to the drag drop manager
                if (DragDropManager != null)
                    DragDropManager.OnDragDropEvent(_dropTarget != null ? _dropTarget.DataContext : null, dragEvent);

                // clear data
                DragDropHelper.SetIsDragging(_dragAdorner.AdornedElement, false);
                DragDropHelper.SetIsDragging(_dragContainer, false);

                // remove adorner
                _dragAdorner.CleanUp();
                // Removing the adorner alone would leave the layer holding the element.
                _adornerLayer.Remove(_dragAdorner);
                _dragAdorner = null;

                DragRegion.UpdateLayout();
            }

            ClearDropTargetsCache();
            AbortRequested = false;

            // bugfix: source could have changed during drag ... we need to invlidate commands
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Called when [drag region changed].
        /// </summary>
        /// <param name="oldRegion">The old region.</param>
        protected virtual void OnDragRegionChanged(FrameworkElement oldRegion)
        {
            if (oldRegion != null)
            {
                // RemoveHandler matches on the delegate's method and target, so new delegate
                // instances still detach the handlers added below.
                oldRegion.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseLeftButtonUp));
                oldRegion.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown));
                oldRegion.RemoveHandler(UIElement.MouseMoveEvent, new MouseEventHandler(OnMouseMove));
                oldRegion.RemoveHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnPreviewMouseMove));
                oldRegion.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown));
                oldRegion.RemoveHandler(UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(OnTouchMove));
                oldRegion.RemoveHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(OnTouchUp));
                oldRegion.RemoveHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(OnTouchDown));
            }

            if (DragRegion != null)
            {
                // Passing true for handledEventsToo means the helper sees input even when child
                // controls such as buttons mark it handled.
                DragRegion.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseLeftButtonUp), true);
                DragRegion.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
                DragRegion.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
                DragRegion.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnPreviewMouseMove), true);
                DragRegion.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown), true);
                DragRegion.AddHandler(UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(OnTouchMove), true);
                DragRegion.AddHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(OnTouchUp), true);
                DragRegion.AddHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(OnTouchDown), true);
            }

            // Cached targets belong to the old region.
            ClearDropTargetsCache();
        }

        /// <summary>
        /// Called when [drop target changed].
        /// </summary>
        /// <param name="oldTarget">The old target.</param>
        protected virtual void OnDropTargetChanged(FrameworkElement oldTarget)
        {
            // Drop-disabled targets never received over events, so they get no leave event either.
            if (oldTarget != null && DragDropHelper.GetIsDropDisabled(oldTarget) == false)
            {
                // raise event, drag leave
                var leaveEvent = new HelperDragDropEventArgs(DragDropData, _inputEventArgs);
                leaveEvent.RoutedEvent = DragDropHelper.HelperDragLeaveEvent;
                leaveEvent.Effects = Effects;
                leaveEvent.SourceOperation = SourceOperation;
                // The target operation is always None for leave, drop and over; handlers may
                // overwrite it on the event they get.
                leaveEvent.TargetOperation = DragDropOperation.None;
                oldTarget.RaiseEvent(leaveEvent);

                // forward information to the drag drop manager
                if (DragDropManager != null)
                    DragDropManager.OnDragDropEvent(oldTarget.DataContext, leaveEvent);
            }
        }

        /// <summary>
        /// Clears the drop targets cache.
        /// </summary>
        private void ClearDropTargetsCache()
        {
            if (_dropTargetsCache != null)
            {
                _dropTargetsCache.Clear();
                _dropTargetsCache = null;
            }
        }

        /// <summary>
        /// Gets the drop targets.
        /// </summary>
        /// <returns>Ienumerable of DependecnyObjects containing the drop targets</returns>
        private IEnumerable<DependencyObject> GetDropTargets()
        {
            IEnumerable<DependencyObject> dropTargets;
            if (_dropTargetsCache == null)
            {
                // The second argument is passed as true; drop targets are those flagged by
                // DragDropHelper.GetIsDropTarget.
                dropTargets = DropRegion.GetChildren(child => DragDropHelper.GetIsDropTarget(child), true);
                _dropTargetsCache = new List<DependencyObject>(dropTargets);
            }
            else
                dropTargets = _dropTargetsCache;

            // Drop-disabled targets are listed first, so when one overlaps an enabled target the
            // disabled one is hit first and blocks it.
            return dropTargets.OrderByDescending(c => DragDropHelper.GetIsDropDisabled(c));
        }

        /// <summary>
        /// Aborts the drag.
        /// </summary>
        private void AbortDrag()
        {
            // touch is no longer pressed (or has ben cancelled), 
            // this will have the same behavior as when dragging is aborted with ESC
            _dragEnabled = false;
            // The target is cleared before StopDrag, so a leave event is raised and the end event
            // goes to the source only.
            DropTarget = null;
            this.StopDrag(true);
        }

        private void OnMouseOrTouchUp(InputEventArgs e)
        {
            // Stored before StopDrag, which builds its end event from _inputEventArgs.
            _inputEventArgs = e;

            if (IsDragging)
            {
                // check for a drop target
                foreach (var target in GetDropTargets())
                {
                    UIElement dropTarget = target as UIElement;
                    if (dropTarget != null)
                    {
                        if (VisualTreeHelper.HitTest(dropTarget, CommonExtensions.GetPosition(dropTarget, e)) != null)
                        {
                            if (DragDropHelper.GetIsDropDisabled(dropTarget) == false)
                            {
                                // raise event, perform drop
                                var dropEvent = new HelperDragDropEventArgs(DragDropData, e);
                                dropEvent.RoutedEvent = DragDropHelper.HelperDragDropEvent;
                                dropEvent.Effects = Effects;
                                dropEvent.SourceOperation = SourceOperation;
                                dropEvent.TargetOperation = DragDropOperation.None;
                                dropTarget.RaiseEvent(dropEvent);

                                // forward information to the drag drop manager
                                if (DragDropManager != null)
                                    DragDropManager.OnDragDropEvent((dropTarget as FrameworkElement).DataContext, dropEvent);

                                // The backing field is set directly so that no leave event follows
                                // the drop.
                                _dropTarget = null;
                            }

                            // Only the first hit counts, even a drop-disabled one, which cancels
                            // the drop.
                            break;
                        }
                    }
                }
            }

            // stop drag and restore touch to defaults
            StopDrag(false);
        }

        private void OnMouseOrTouchMove(InputEventArgs e)
        {
            _inputEventArgs = e;

            if (IsDragging && _dragAdorner != null)
            {
                // Clicks turned off in the middle of a drag cancel it, as Escape would.
                if (TouchMonitorBehavior.IsClickEnabled == false)
                {
                    e.Handled = true;
                    AbortDrag();
                    return;
                }

                // calc delta
                var currentPosition = CommonExtensions.GetPosition(_dragAdorner.AdornedElement, e);
                var deltaX = currentPosition.X - _startPosition.X;
                var deltaY = currentPosition.Y - _startPosition.Y;

                // check for change
                var changeX = Math.Abs(_dragAdorner.DeltaX - _adornerDelta.X);
                var changeY = Math.Abs(_dragAdorner.DeltaY - _adornerDelta.Y);

                // update delta
                _dragAdorner.DeltaX = deltaX;
                _dragAdorner.DeltaY = deltaY;

                // Hit testing every target on every small move costs a lot, so tests run only
                // after the offset moves more than 6 units on either axis.
                if (changeX > 6 || changeY > 6)
                {
                    // update adorner delta
                    _adornerDelta = new Point(_dragAdorner.DeltaX, _dragAdorner.DeltaY);

                    // check for a drop target
                    var dropTargets = GetDropTargets();
                    FrameworkElement currentTarget = null;
                    HitTestResult currentHit = null;
                    foreach (var target in dropTargets)
                    {
                        var dropTarget = target as UIElement;
                        if (dropTarget != null)
                        {
                            currentHit = VisualTreeHelper.HitTest(dropTarget, CommonExtensions.GetPosition(dropTarget, e));
                            if (currentHit != null)
                            {
                                currentTarget = dropTarget as FrameworkElement;

                                // update the adorner
                                var dropEvent = new HelperDragDropEventArgs(DragDropData, e);
                                dropEvent.RoutedEvent = DragDropHelper.HelperDragOverEvent;
                                dropEvent.Effects = Effects;
                                dropEvent.SourceOperation = SourceOperation;
                                dropEvent.TargetOperation = DragDropOperation.None;

                                // do not raise events on drop-disabled controls
                                // forward information to the drag drop manager
                                Object context = null;
                                // A drop-disabled target still counts as hit and blocks targets
                                // below it, but gets no event and passes a null context to the
                                // manager.
                                if (!DragDropHelper.GetIsDropDisabled(dropTarget))
                                {
                                    dropTarget.RaiseEvent(dropEvent);
                                    context = (dropTarget as FrameworkElement).DataContext;
                                }

                                if (DragDropManager != null)
                                    DragDropManager.OnDragDropEvent(context, dropEvent);

                                // Copies the operations back from the event, where over handlers
                                // may have changed them, so the adorner shows what the target will
                                // do.
                                _dragAdorner.SourceOperation = dropEvent.SourceOperation;
                                _dragAdorner.TargetOperation = dropEvent.TargetOperation;

                                break;
                            }
                        }
                    }

                    // update drop target
                    if (currentHit == null)
                    {
                        _dragAdorner.SourceOperation = SourceOperation;
                        _dragAdorner.TargetOperation = DragDropOperation.None;
                    }

                    // Goes through the property so that leaving a target raises its leave event;
                    // null when nothing was hit.
                    DropTarget = currentTarget;
                }

                e.Handled = true;
            }
        }

        private void OnPreviewMouseOrTouchMove(InputEventArgs e, bool canDrag)
        {
            // A drag starts only from the preview move with the left button down, auto-drag on,
            // and no drag or leftover adorner present.
            if (canDrag && IsAutoDragEnabled && !IsDragging && _dragAdorner == null)
            {
                // get position
                var currentMousePosition = CommonExtensions.GetPosition(DragRegion, e);

                // get drag control
                var itemToDrag = GetElementToDrag<FrameworkElement>(DragRegion, currentMousePosition);
                if (itemToDrag == null)
                    return;

                // get DataContext
                var context = itemToDrag.DataContext;
                // Items without a DataContext cannot be dragged, since the data object is built
                // from that value.
                if (context == null)
                    return;

                // calc the current mouse position
                currentMousePosition = CommonExtensions.GetPosition(itemToDrag, e);

                // create the drag drop data
                var dragDropData = new DataObject(context.GetType(), context);

                // decide which element should be dragged
                // by default it is the control you've dragged, e.g. button
                FrameworkElement dragElement = null;
                if (dragElement == null)
                    dragElement = itemToDrag;

                // check if drag is allowed
                DragDropManager = DragDropHelper.GetDragDropManager(DragRegion);
                if (DragDropManager != null)
                {
                    if (DragDropManager.CanStartDrag(context) == false)
                        return;
                }

                // start the drag drop operation
                StartDrag(dragElement, itemToDrag, currentMousePosition, dragDropData, DragDropOperation.Move);
                // The start move is marked handled so controls under the pointer do not act on it
                // as well.
                e.Handled = true;
            }
        }

        private static T GetElementToDrag<T>(Visual reference, Point p) where T : DependencyObject
        {
            var hit = VisualTreeHelper.HitTest(reference, p);
            if (hit != null)
            {
                // find the parent
                DependencyObject parent = hit.VisualHit;

                // if the hit control is a UIElement, check if it is visible
                if (parent is UIElement && !(parent as UIElement).IsVisible)
                    return null;

                // Walks up from the hit element to the nearest ancestor of type T that is flagged
                // drag-enabled.
                while (parent != null)
                {
                    // if control is drag enabled, return it
                    var item = parent as T;
                    if (item != null && DragDropHelper.GetIsDragEnabled(item))
                        return item;

                    // move to parent
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }

            return null;
        }

        #region eventhandler

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && this.IsDragging)
            {
                AbortDrag();
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseOrTouchUp(e);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A new press enables dragging only when clicks are allowed and no drag or abort is in
            // progress.
            _dragEnabled = TouchMonitorBehavior.IsClickEnabled && !(this.IsDragging || this.AbortRequested);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseOrTouchMove(e);
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            OnPreviewMouseOrTouchMove(e, e.LeftButton == MouseButtonState.Pressed);
        }

        private void OnTouchMove(object sender, TouchEventArgs e)
        {
            OnMouseOrTouchMove(e);
        }

        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            OnMouseOrTouchUp(e);
        }

        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            _dragEnabled = TouchMonitorBehavior.IsClickEnabled && !(this.IsDragging || this.AbortRequested);
        }

        #endregion
    }
}
