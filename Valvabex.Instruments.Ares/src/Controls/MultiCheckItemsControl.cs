using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Valvabex.UI.Controls;

namespace Valvabex.Instruments.Ares.Controls
{
    /// <summary>
    /// Implements an extension of items control, to support single and multiple
    /// selection with ToggleButtons, by dragging mouse or touch gesture, as well as
    /// singe selection regardless of current mode.
    /// </summary>
    public class MultiCheckItemsControl : ItemsControl
    {
        //Protected for multiple check extended classess.
        protected int ToggleButtonGroup { get; set; }
        protected bool IsItemChecked { get; set; }
        protected ToggleButton CurrentToggleButton { get; set; }

        //Set if IsSingleModeSelection is disabled.
        bool _isMultiSelection;

        // Did we really drag ?
        bool _selectionChanged;

        //Store first selected item to verify changes.
        ToggleButton _firstSelected;

        ///<summary>
        /// Definition of grouping property, which will identify the groups of
        /// toggle buttons, contained in the multi check items control.
        ///</summary>
	    public static readonly DependencyProperty GroupProperty =
		    DependencyProperty.RegisterAttached("Group", typeof(int), typeof(MultiCheckItemsControl),
			    new FrameworkPropertyMetadata(0));

        ///<summary>
        /// Definition of set property, such that any toggle button can be set
        /// into 'signe only selection' such as Extended button.
        ///</summary>
	    public static readonly DependencyProperty IsSingleSelectionItemProperty =
		    DependencyProperty.RegisterAttached("IsSingleSelectionItem", typeof(bool), typeof(MultiCheckItemsControl),
			    new FrameworkPropertyMetadata());

        ///<summary>
        /// Definition of property, such that the items control can be set
        /// into single selection mode or multi-selection mode.
        ///</summary>
	    public static readonly DependencyProperty IsSingleSelectionModeProperty =
            DependencyProperty.Register("IsSingleSelectionMode", typeof(bool), typeof(MultiCheckItemsControl), new PropertyMetadata());

        ///<summary>
        /// Definition of property, such that whether or not there is an
        /// operation busy with the multi check items control.
        ///</summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(MultiCheckItemsControl), new PropertyMetadata());

        /// <summary>
        /// Gets the toggle button attached into this control.
        /// </summary>
        /// <param name="d">Dependency object, in this case it is ToggleButton.</param>
        /// <returns>The dependency property Group integer value.</returns>
        public static int GetGroup(DependencyObject d)
        {
            return (int)d.GetValue(GroupProperty);
        }

        /// <summary>
        /// Sets the toggle button property Group, so that the button can be
        /// identified in the multi check items control.
        /// </summary>
        /// <param name="d">Depndency object on which the property Group is set.</param>
        /// <param name="value">Group number value.</param>
        public static void SetGroup(DependencyObject d, int value)
        {
            d.SetValue(GroupProperty, value);
        }

        /// <summary>
        /// Gets the single selection item property value.
        /// </summary>
        /// <param name="element">The dependency object, which was set
        /// to be an single selection item.</param>
        /// <returns>True, if the dependency object is set to be a signle
        /// selection item.</returns>
        public static bool GetIsSingleSelectionItem(DependencyObject element)
        {
            return (bool)element.GetValue(IsSingleSelectionItemProperty);
        }

        /// <summary>
        /// Sets a dependency object to be a single selection item or not.
        /// </summary>
        /// <param name="element">The dependency object to be set for single selection.</param>
        /// <param name="value">True to set as single selection item.</param>
        public static void SetIsSingleSelectionItem(DependencyObject element, bool value)
        {
            element.SetValue(IsSingleSelectionItemProperty, value);
        }

        ///<summary>
        /// Gets or sets the property whether the items control is in single
        /// selection mode, or multi-selection mode.
        ///</summary>
        public bool IsSingleSelectionMode
        {
            get { return (bool)GetValue(IsSingleSelectionModeProperty); }
            set { SetValue(IsSingleSelectionModeProperty, value); }
        }

        ///<summary>
        /// Gets or sets the property indicating whether the items control
        /// is currently performing multiple selection operations.
        ///</summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        ///<summary>
        /// Process the preview mouse down event, to detect multiple selection
        /// operation; managing dasbbed dragging on ToggleButtons.
        ///</summary>
        ///<param name="e">The mouse button event arguments.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)

        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Reset drag and drop members
            _firstSelected = CurrentToggleButton = null;
            _selectionChanged = false;

            // Find the toggle button that was clicked
            Point pt = e.GetPosition(this);
            // HitTestFilter sets CurrentToggleButton as a side effect. The callback result itself
            // is ignored, and the last toggle button met by the filter wins.
            VisualTreeHelper.HitTest(this, HitTestFilter, HitTestResult,
                new PointHitTestParameters(pt));
            
            if ((CurrentToggleButton != null) &&
                (CurrentToggleButton.IsEnabled))
            {
                // Set multi selection variables
                IsBusy = true;
                _firstSelected = CurrentToggleButton;
                int group = GetGroup(CurrentToggleButton);
                // The new state is the opposite of the first button's state, and the whole drag
                // then applies that same state. An indeterminate (null) state counts as not
                // unchecked, so the drag will uncheck.
                IsItemChecked = (CurrentToggleButton.IsChecked == false);

                //Enable or Disable drag action for multiple item selection, according to mode.
				bool isMultiSelection = !IsSingleSelectionMode;

                // Group 0 is the default and means no grouping. Such buttons only toggle
                // themselves, and IsBusy stays true until the button is released.
                if (group != 0)
                {
                    ToggleButtonGroup = group;
                    _isMultiSelection = isMultiSelection;

                    // Do the drag and drop
                    if (_isMultiSelection)
                    {
                        // The first button is set at once, and the mouse is captured so move and
                        // up events still arrive when the pointer leaves an item.
                        CurrentToggleButton.IsChecked = IsItemChecked;
                        this.CaptureMouse();
                        e.Handled = true;
                    }
                    else
                    {
                        // In single mode no drag is tracked, and OnDragEnded runs on press, which
                        // may clear the other group members straight away.
                        OnDragEnded();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the mouse left button.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)

        {
            base.OnMouseLeftButtonUp(e);

            // Capture is released and multi mode cleared before OnDragEnded, so no later move can
            // change a button after the selection is settled.
            this.ReleaseMouseCapture();
            _isMultiSelection = false;

            OnDragEnded();
        }

        /// <summary>
        /// Overrides the mouse move event for the items control, to check
        /// whether or not the current cartridge checked.
        /// </summary>
        /// <param name="e">The mouse event arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moves matter only during a drag started on a grouped item in multi mode; otherwise
            // they pass straight to the base class.
            if (_isMultiSelection)
            {
                SetCurrentCartridgeIsChecked(e);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Overrides the touch move event for the items control, to check whether
        /// or not the current cartridge is checked.
        /// </summary>
        /// <param name="e">The touch event arguments.</param>
        protected override void OnTouchMove(TouchEventArgs e)

        {
            if (_isMultiSelection)
            {
                SetCurrentCartridgeIsChecked(e);
            }

            base.OnTouchMove(e);
        }

        /// <summary>
        /// Processes the multiple selection operation, when touch up is detected.
        /// </summary>
        /// <param name="e">The touch event arguments.</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            _isMultiSelection = false;
            // Touch release ends the drag the same way as mouse release, because both touch and
            // mouse paths set the same state.
            OnDragEnded();
        }

        /// <summary>
        /// Implements the hit test filter, to catch ToggleButtons on the items control.
        /// </summary>
        /// <param name="o">The dependency object to test against.</param>
        /// <returns>If the object found to be Togglebutton, hit test result
        /// behavior will be 'stop'.</returns>
        private HitTestFilterBehavior HitTestFilter(DependencyObject o)
        {
            // Test for the object value you want to filter.
            ICommandSource element = o as ICommandSource;
            // Buttons that have a command stop the hit test without becoming the current button,
            // so they are never checked by a drag.
            if (element != null && element.Command != null)
            {
                return HitTestFilterBehavior.Stop;
            }

            CurrentToggleButton = o as ToggleButton;
            if (CurrentToggleButton != null)
            {
                return HitTestFilterBehavior.Stop;
            }

            // Visual object and descendants are part of hit test.
            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Implements the empty result behavior for hit tests, which will always
        /// yield to 'continue'.
        /// </summary>
        /// <param name="result">The hit test result.</param>
        /// <returns>Always returns 'continue'.</returns>
        private HitTestResultBehavior HitTestResult(HitTestResult result)
        {
            // All filtering is done in HitTestFilter; result callbacks only keep the walk going.
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Sets the ToggleButton to be checked, once the mouse dragging is detected,
        /// and the ToggleButton's property 'checked' has been changed.
        /// </summary>
        /// <param name="e">The input event arguments</param>
        private void SetCurrentCartridgeIsChecked(InputEventArgs e)
        {
            // GetPosition is used on the general InputEventArgs, so the mouse and touch paths
            // share one hit test.
            Point pt = this.GetPosition(e);
            VisualTreeHelper.HitTest(this, HitTestFilter, HitTestResult,
                new PointHitTestParameters(pt));

            // Check and uncheck the toggle button on the fly
            if ((CurrentToggleButton != null) &&
                (GetGroup(CurrentToggleButton) == ToggleButtonGroup) &&
                (CurrentToggleButton.IsEnabled) &&
                (CurrentToggleButton.IsChecked != IsItemChecked))
            {
                CurrentToggleButton.IsChecked = IsItemChecked;
                _selectionChanged = true;
            }
        }

        /// <summary>
        /// Handles drag and the event when it ends.
        /// </summary>
        private void OnDragEnded()
        {
            // Uncheck the other group members
            if ((_firstSelected != null) && (!_selectionChanged) && (IsItemChecked))
            {
                //If first selected is an single selection item, ignore all others and keep it.
				bool _isSingleItem = GetIsSingleSelectionItem(_firstSelected);

                // We are only clicking one item - uncheck all others in same group
                int groupNum = GetGroup(_firstSelected);
                if (IsSingleSelectionMode || _isSingleItem)
                {
                    for (int ix = 0; ix < Items.Count; ix++)
                    {
                        // ContainerFromIndex returns null for items whose containers are not
                        // generated, and panel is then used without a null check.
                        FrameworkElement panel = ItemContainerGenerator.ContainerFromIndex(ix) as FrameworkElement;

                        // Only the first matching toggle button in each container is found, so a
                        // container is expected to hold at most one button per group.
                        ToggleButton tb =
                            panel.GetChildren(d => ((d is ToggleButton) &&
                                (GetGroup(d) == groupNum) &&
                                (d != _firstSelected)), true).FirstOrDefault() as ToggleButton;

                        if ((tb != null) && (GetGroup(tb) == groupNum))
                        {
                            tb.IsChecked = false;
                        }
                    }
                }
            }

            _firstSelected = null;
            _selectionChanged = false;

            // IsBusy is cleared on every path through here, including clicks that changed nothing.
            IsBusy = false;
        }
    }
}
