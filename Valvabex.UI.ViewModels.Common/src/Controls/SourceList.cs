/*
 * Palette list that supplies new protocol steps by drag and removes steps dragged back onto it. A
 * touch or a left press on an item arms _canStartDrag, and the next move starts a Copy drag
 * through the ancestor DragHelper. That drag's data is a freshly constructed instance of the
 * item's DataContext type and has no source list. As a drop target, the list takes a Move drag
 * that carries a source list out of that list when it is dropped here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.Controls
{
    public class SourceList : ListBox
    {
        /// <summary>
        /// Armed by a press or touch on an item; cleared on touch up, on a move without the left
        /// button, or on movement over a command source.
        /// </summary>
        private bool _canStartDrag = false;

        public SourceList()
        {
            this.AddHandler(DragDropHelper.HelperDragDropEvent, new HelperDragDropEventHandler(OnHelperDragDrop));
            this.AddHandler(DragDropHelper.HelperDragOverEvent, new HelperDragDropEventHandler(OnHelperDragOver));
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            if (!(e.OriginalSource is ICommandSource))
            {
                // The touched item is selected as well as armed; a touch on a command source
                // leaves the flag unchanged.
                ListBoxItem dragItem = this.GetDragItem(e);
                this._canStartDrag = (dragItem != null);
                if (this._canStartDrag)
                {
                    dragItem.IsSelected = true;
                }

            }
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            this._canStartDrag = false;
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);
            // Moving over a command source disarms the drag.
            if (e.OriginalSource is ICommandSource)
            {
                this._canStartDrag = false;
                return;
            }
            if (this._canStartDrag)
            {
                this.TryStartDragDrop(e);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Only a left press away from any command source arms the drag.
            if (e.LeftButton == MouseButtonState.Pressed && !(e.OriginalSource is ICommandSource))
            {
                this._canStartDrag = (this.GetDragItem(e) != null);
            }
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton != MouseButtonState.Pressed || e.OriginalSource is ICommandSource)
            {
                this._canStartDrag = false;
                return;
            }
            if (this._canStartDrag)
            {
                this.TryStartDragDrop(e);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SourceItem();
        }

        private ListBoxItem GetDragItem(InputEventArgs e)
        {
            Point position = CommonExtensions.GetPosition(this, e);
            return CommonExtensions.GetTopmostVisual<ListBoxItem>(this, position);
        }

        /// <summary>
        /// Returns true once StartDrag is called. The helper is looked up on each call, and an
        /// active drag makes the method return false, so repeated moves do not restart the drag.
        /// </summary>
        private bool TryStartDragDrop(InputEventArgs e)
        {
            DragHelper parentDragHelper = DragDropHelper.GetParentDragHelper(this);
            if (parentDragHelper == null)
            {
                return false;
            }
            if (parentDragHelper.IsDragging)
            {
                return false;
            }
            Point position = CommonExtensions.GetPosition(this, e);
            ListBoxItem topmostVisual = CommonExtensions.GetTopmostVisual<ListBoxItem>(this, position);
            if (topmostVisual != null)
            {
                ContentPresenter firstChild = CommonExtensions.GetFirstChild<ContentPresenter>(topmostVisual, true);
                position = CommonExtensions.GetPosition(topmostVisual, e);
                // A new instance is built for each drag, so the palette item itself never enters a
                // protocol. The DataContext type needs a public parameterless constructor or
                // Activator.CreateInstance throws, and a type that is not IProtocolOperation
                // yields a null step.
                object instance = Activator.CreateInstance(topmostVisual.DataContext.GetType());
                // With a null source list, no drop target removes anything for this step.
                OperationDataObject @object = new OperationDataObject(null, instance as IProtocolOperation);
                DataObject data = new DataObject(typeof(OperationDataObject), @object);
                // The list itself is the drag source, and the operation is Copy.
                parentDragHelper.StartDrag(firstChild, this, position, data, DragDropOperation.Copy);
                return true;
            }
            return false;
        }

        private void OnHelperDragDrop(object sender, HelperDragDropEventArgs e)
        {
            OperationDataObject operationDataObject = e.Data.GetData(typeof(OperationDataObject)) as OperationDataObject;
            // Only a Move with a source list is removed from that list; a Copy drag from this
            // palette dropped back here changes nothing.
            if (e.SourceOperation == DragDropOperation.Move && operationDataObject != null && operationDataObject.SourceList != null)
            {
                operationDataObject.SourceList.Remove(operationDataObject.ProtocolOperation);
            }
        }

        /// <summary>
        /// While a Move drag of a protocol step is over the palette, the target operation is
        /// reported as Remove: a drop here removes the step from its list.
        /// </summary>
        private void OnHelperDragOver(object sender, HelperDragDropEventArgs e)
        {
            OperationDataObject operationDataObject = e.Data.GetData(typeof(OperationDataObject)) as OperationDataObject;
            if (e.SourceOperation == DragDropOperation.Move && operationDataObject != null && operationDataObject.SourceList != null)
            {
                e.TargetOperation = DragDropOperation.Remove;
            }
        }
    }
}
