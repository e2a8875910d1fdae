/*
 * Drives keyboard navigation of a single selected well in an attached PlateControl while an
 * IPropertyEditor edits that well's properties. Every key arrives first in OnPreviewKeyDown, which
 * hands it to ProcessKey. ProcessKey marks the event handled up front, picks a move, undo or focus
 * change from the key and its modifiers, and closes any open well tooltips at the end. Each move
 * reads the one selected WellCoordinate and replaces PlateControl.UserSelection with a new
 * one-well collection. At a grid border a move can continue to the next or previous linear
 * position, optionally wrapping around the plate. Assigning PlateControl moves the
 * selection-change subscription to the new plate, and each single-well selection then selects the
 * editor's first property item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Event data for a plate's UserSelectionChanged event; it carries only the selection as it was
    /// before the change, so handlers read the new selection from the plate itself.
    /// </summary>
    public class UserSelectionChangedEventArgs : EventArgs
    {
        public UserSelectionChangedEventArgs(Common.WellCoordinateCollection oldSelection)
        {
            this.OldSelection = oldSelection;
        }

        public Common.WellCoordinateCollection OldSelection { get; private set; }
    }

    /// <summary>
    /// Represents a <see cref="PlateEditorControl"/> object used to edit one or more properties that are associated with a particular spatial coordinate in a <see cref="PlateControl"/>.
    /// </summary>
    public class PlateEditorControl : ItemsControl
    {
        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        static PlateEditorControl()
        {
            // The change callback keeps the UserSelectionChanged subscription in step with
            // whichever plate is assigned.
            PlateControlProperty = DependencyProperty.Register("PlateControl", typeof(PlateControl), typeof(PlateEditorControl), new PropertyMetadata(OnPlateControlChanged));
            PropertyEditorProperty = DependencyProperty.Register("PropertyEditor", typeof(IPropertyEditor), typeof(PlateEditorControl), new PropertyMetadata(OnPropertyEditorChanged));
            // Empty metadata gives both navigation flags the bool default of false, so border
            // moves stop at the edge until a caller turns them on.
            AllowLinearNavigationProperty = DependencyProperty.Register("AllowLinearNavigation", typeof(bool), typeof(PlateEditorControl), new PropertyMetadata());
            AllowCyclicNavigationProperty = DependencyProperty.Register("AllowCyclicNavigation", typeof(bool), typeof(PlateEditorControl), new PropertyMetadata());

            // Makes WPF look up this control's default style and template by its own type instead
            // of ItemsControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlateEditorControl), new FrameworkPropertyMetadata(typeof(PlateEditorControl)));
        }

        #endregion



        #region Overrides

        /// <summary>
        /// Preview events tunnel from the root down, so this runs before the focused property
        /// editor gets the key; keys that ProcessKey marks handled skip the editor's ordinary key
        /// handlers.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            ProcessKey(e);

            // Do the base class handling
            base.OnPreviewKeyDown(e);
        }

        #endregion



        #region Change handlers

        private static void OnPlateControlChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var csPropertyEditor = target as PlateEditorControl;
            // The static callback only forwards to the instance method, which derived classes can
            // override.
            csPropertyEditor.OnPlateChanged(e.OldValue as PlateControl, e.NewValue as PlateControl);
        }



        /// <summary>
        /// Unhooking the old plate before hooking the new one means only the currently assigned
        /// plate can drive the editor; a null on either side simply skips that step.
        /// </summary>
        protected virtual void OnPlateChanged(PlateControl oldPlate, PlateControl newPlate)
        {
            if (oldPlate != null)
            {
                oldPlate.UserSelectionChanged -= PlateControlUserSelectionChanged;
            }

            if (newPlate != null)
            {
                newPlate.UserSelectionChanged += PlateControlUserSelectionChanged;
            }
        }



        private void PlateControlUserSelectionChanged(object sender, UserSelectionChangedEventArgs e)
        {
            // Only a single-well selection moves the editor to its first property item (index 0,
            // passing true); empty or multi-well selections leave the editor as it is.
            if (this.PlateControl.UserSelection != null && this.PlateControl.UserSelection.Count == 1)
            {
                bool bSamePosition = false;
                if (e.OldSelection != null && e.OldSelection.Count == 1)
                {
                    bSamePosition = (e.OldSelection[0].PositionID == this.PlateControl.UserSelection[0].PositionID);
                }
                this.PropertyEditor.SelectPropertyItem(0, true);
            }
        }

        #endregion



        #region Dependency properties (public)

        public PlateControl PlateControl
        {
            get { return (PlateControl)GetValue(PlateControlProperty); }
            set { SetValue(PlateControlProperty, value); }
        }
        public static readonly DependencyProperty PlateControlProperty;



        private static void OnPropertyEditorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public IPropertyEditor PropertyEditor
        {
            get { return (IPropertyEditor)GetValue(PropertyEditorProperty); }
            set { SetValue(PropertyEditorProperty, value); }
        }
        public static readonly DependencyProperty PropertyEditorProperty;



        /// <summary>
        /// When true, a move that would cross a row or column border continues at the next or
        /// previous linear position instead of doing nothing.
        /// </summary>
        public bool AllowLinearNavigation
        {
            get { return (bool)GetValue(AllowLinearNavigationProperty); }
            set { SetValue(AllowLinearNavigationProperty, value); }
        }
        public static readonly DependencyProperty AllowLinearNavigationProperty;



        /// <summary>
        /// Read only by the linear-position moves: when true, going past the last well wraps to the
        /// first and the reverse; when false the selection stays put.
        /// </summary>
        public bool AllowCyclicNavigation
        {
            get { return (bool)GetValue(AllowCyclicNavigationProperty); }
            set { SetValue(AllowCyclicNavigationProperty, value); }
        }
        public static readonly DependencyProperty AllowCyclicNavigationProperty;

        #endregion



        #region Keyboard processing

        /// <summary>
        /// Dispatches a key to a navigation, undo or focus action. Modifier state is read from
        /// Keyboard rather than from the event, and Handled starts as true so only keys reaching a
        /// default branch below are passed on.
        /// </summary>
        protected virtual void ProcessKey(KeyEventArgs e)
        {
            bool bShiftKey = Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift);
            bool bCtrlKey = Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl);
            bool bArrowKey = (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down);
            bool bAltKey = Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.LeftAlt);

            e.Handled = true;

            // With Alt held WPF reports Key.System in e.Key and the real key in SystemKey; after
            // this step such a press falls through to the final default branch and is left
            // unhandled.
            if ((bAltKey) && (e.SystemKey == Key.Return))
            {
                PropertyEditor.SelectNextPropertyItem(true); // Start of Selection
            }

            // Move among positions
            if (e.Key == Key.Return)
            {
                // Return moves down and Shift+Return moves up, so entering values walks a column;
                // Ctrl+Return moves nothing but is still marked handled.
                if (bShiftKey)
                {
                    this.MovePlateSelectionUp();
                }
                else if (!bCtrlKey)
                    this.MovePlateSelectionDown();
            }
            else if (e.Key == Key.Tab)
            {
                // Tab and Shift+Tab move right and left along a row, taking the place of normal
                // focus traversal because the event is handled.
                if (bShiftKey)
                    this.MovePlateSelectionLeft();
                else
                    this.MovePlateSelectionRight();
            }

            // Cancel current property editing and restore original value
            else if (e.Key == Key.Escape)
            {
                this.PropertyEditor.UndoCurrentProperty();
            }

            // Change focus from property editors to the plate grid
            else if (bShiftKey && bArrowKey)
            {
                // Shift with an arrow hands keyboard focus to the plate grid instead of moving the
                // selection.
                this.PlateControl.Focus();
            }

            // Move among destination positions
            else
            {
                // Move to edges
                if (bCtrlKey)
                {
                    // Ctrl+arrow jumps to the matching border; the null argument keeps the other
                    // axis unchanged.
                    switch (e.Key)
                    {
                        case Key.Left:
                            this.MovePlateSelectionToEdge(true, null);
                            break;

                        case Key.Right:
                            this.MovePlateSelectionToEdge(false, null);
                            break;

                        case Key.Up:
                            this.MovePlateSelectionToEdge(null, true);
                            break;

                        case Key.Down:
                            this.MovePlateSelectionToEdge(null, false);
                            break;

                        default:
                            e.Handled = false;
                            break;
                    }
                }

                // Move within the grid destination range
                else
                {
                    switch (e.Key)
                    {
                        case Key.Left:
                            this.MovePlateSelectionLeft();
                            break;

                        case Key.Right:
                            this.MovePlateSelectionRight();
                            break;

                        case Key.Up:
                            this.MovePlateSelectionUp();
                            break;

                        case Key.Down:
                            this.MovePlateSelectionDown();
                            break;

                        default:
                            e.Handled = false;
                            break;
                    }
                }
            }

            // Runs after every key, handled or not, so tooltips from the previous well don't stay
            // open over the new selection.
            this.HideWellTooltips();
        }



        /// <summary>
        /// True means the first row or column, false the last, null keeps the current index.
        /// Example on an 8-row, 12-column plate: from row 3, column 5, left = false and top = null
        /// gives row 3, column 11. Nothing happens unless exactly one well is selected.
        /// </summary>
        protected void MovePlateSelectionToEdge(bool? left, bool? top)
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                var pos = this.PlateControl.UserSelection[0] as Common.WellCoordinate;
                int nNewTop;
                int nNewLeft;

                // Change the left
                if (left.HasValue)
                    nNewLeft = left.Value ? 0 : (this.PlateControl.Columns - 1);

                // Leave the left
                else
                    nNewLeft = pos.ColumnIndex;

                // Change the top
                if (top.HasValue)
                    nNewTop = top.Value ? 0 : (this.PlateControl.Rows - 1);

                // Leave the top
                else
                    nNewTop = pos.RowIndex;

                // The selection is replaced with a fresh one-well collection rather than edited in
                // place; the same pattern ends every move below.
                var posColl = new Common.WellCoordinateCollection
                {
                    new Common.WellCoordinate(nNewTop, nNewLeft)
                };

                this.PlateControl.UserSelection = posColl;
            }
        }



        /// <summary>
        /// Moves one row down; from the last row, with linear navigation on, it continues to the
        /// top of the next column through MovePlateSelectionToNextLinearPosition. The three sibling
        /// moves mirror this for up, left and right.
        /// </summary>
        protected void MovePlateSelectionDown()
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                var pos = this.PlateControl.UserSelection[0] as Common.WellCoordinate;

                if (pos.RowIndex < this.PlateControl.Rows - 1)
                {
                    var posColl = new Common.WellCoordinateCollection
                    {
                        new Common.WellCoordinate(pos.RowIndex + 1, pos.ColumnIndex)
                    };

                    this.PlateControl.UserSelection = posColl;
                }
                else
                {
                    if (this.AllowLinearNavigation)
                    {
                        this.MovePlateSelectionToNextLinearPosition();
                    }
                }
            }
        }



        protected void MovePlateSelectionUp()
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                var pos = this.PlateControl.UserSelection[0] as Common.WellCoordinate;

                if (pos.RowIndex > 0)
                {
                    var posColl = new Common.WellCoordinateCollection
                    {
                        new Common.WellCoordinate(pos.RowIndex - 1, pos.ColumnIndex)
                    };

                    this.PlateControl.UserSelection = posColl;
                }
                else
                {
                    if (this.AllowLinearNavigation)
                    {
                        this.MovePlateSelectionToPrevLinearPosition();
                    }
                }
            }
        }



        protected void MovePlateSelectionLeft()
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                var pos = this.PlateControl.UserSelection[0] as Common.WellCoordinate;

                if (pos.ColumnIndex > 0)
                {
                    var posColl = new Common.WellCoordinateCollection
                    {
                        new Common.WellCoordinate(pos.RowIndex, pos.ColumnIndex - 1)
                    };

                    this.PlateControl.UserSelection = posColl;
                }
                else
                {
                    if (this.AllowLinearNavigation)
                    {
                        this.MovePlateSelectionToPrevLinearPosition();
                    }
                }
            }
        }



        protected void MovePlateSelectionRight()
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                var pos = this.PlateControl.UserSelection[0] as Common.WellCoordinate;

                if (pos.ColumnIndex < this.PlateControl.Columns - 1)
                {
                    var posColl = new Common.WellCoordinateCollection
                    {
                        new Common.WellCoordinate(pos.RowIndex, pos.ColumnIndex + 1)
                    };

                    this.PlateControl.UserSelection = posColl;
                }
                else
                {
                    if (this.AllowLinearNavigation)
                    {
                        this.MovePlateSelectionToNextLinearPosition();
                    }
                }
            }
        }



        /// <summary>
        /// Advances from a border well. At the last column it goes to column 0 of the next row;
        /// otherwise at the last row it goes to row 0 of the next column; an interior well is left
        /// alone. The last-column test wins for the corner. Example, 8 rows by 12 columns: row 2,
        /// column 11 becomes row 3, column 0; row 7, column 4 becomes row 0, column 5; row 7,
        /// column 11 becomes row 8, which wraps to row 0, column 0 only when cyclic navigation is
        /// on.
        /// </summary>
        protected void MovePlateSelectionToNextLinearPosition()
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                // pos is a copy of the selected well, so the assignments below leave the current
                // selection as it is.
                var pos = this.PlateControl.UserSelection[0].Clone() as Common.WellCoordinate;

                // Move horizontally to the left edge of next row
                if (pos.ColumnIndex == this.PlateControl.Columns - 1)
                {
                    pos.ColumnIndex = 0;
                    pos.RowIndex++;

                    // Past the last row: wrap to the first row when cyclic, otherwise return and
                    // leave the selection unchanged.
                    if (pos.RowIndex >= this.PlateControl.Rows)
                    {
                        if (this.AllowCyclicNavigation)
                        {
                            pos.RowIndex = 0;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Move vertically to the top of next column
                else if (pos.RowIndex == this.PlateControl.Rows - 1)
                {
                    pos.ColumnIndex++;
                    pos.RowIndex = 0;

                    if (pos.ColumnIndex >= this.PlateControl.Columns)
                    {
                        if (this.AllowCyclicNavigation)
                        {
                            pos.ColumnIndex = 0;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Unknown position
                else
                {
                    return;
                }

                var posColl = new Common.WellCoordinateCollection
                {
                    new Common.WellCoordinate(pos.RowIndex, pos.ColumnIndex)
                };

                this.PlateControl.UserSelection = posColl;
            }
        }



        /// <summary>
        /// Mirror of the forward move: column 0 goes to the last column of the previous row,
        /// otherwise row 0 goes to the last row of the previous column. Example, 8 by 12: row 3,
        /// column 0 becomes row 2, column 11; row 0, column 5 becomes row 7, column 4; row 0,
        /// column 0 becomes row -1, which wraps to row 7, column 11 only when cyclic.
        /// </summary>
        protected void MovePlateSelectionToPrevLinearPosition()
        {
            if (this.PlateControl.UserSelection.Count == 1)
            {
                // Working on a clone keeps the selected coordinate itself untouched when the
                // method returns early.
                var pos = this.PlateControl.UserSelection[0].Clone() as Common.WellCoordinate;

                // Move horizontally to the right edge of previous row
                if (pos.ColumnIndex == 0)
                {
                    pos.ColumnIndex = this.PlateControl.Columns - 1;
                    pos.RowIndex--;

                    if (pos.RowIndex < 0)
                    {
                        if (this.AllowCyclicNavigation)
                        {
                            pos.RowIndex = this.PlateControl.Rows - 1;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Move vertically to the bottom of previous column
                else if (pos.RowIndex == 0)
                {
                    pos.ColumnIndex--;
                    pos.RowIndex = this.PlateControl.Rows - 1;

                    if (pos.ColumnIndex < 0)
                    {
                        if (this.AllowCyclicNavigation)
                        {
                            pos.ColumnIndex = this.PlateControl.Columns - 1;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Unknown position
                else
                {
                    return;
                }

                var posColl = new Common.WellCoordinateCollection
                {
                    new Common.WellCoordinate(pos.RowIndex, pos.ColumnIndex)
                };

                this.PlateControl.UserSelection = posColl;
            }
        }

        #endregion

        /// <summary>
        /// Closes tooltips on the wells in the plate template's ResultsPanel; if that part isn't
        /// found, nothing happens.
        /// </summary>
        private void HideWellTooltips()
        {
            var wellPanel = this.PlateControl.GetTemplateChild<Panel>("ResultsPanel", false);
            if (wellPanel != null)
            {
                // The foreach casts every child to DataWell, so the panel is expected to hold only
                // DataWell elements; wells whose tooltip isn't a ToolTip object are skipped.
                foreach(DataWell well in wellPanel.Children)
                {
                    if (well != null)
                    {
                        var wellTT = ToolTipService.GetToolTip(well) as ToolTip;
                        if (wellTT != null)
                        {
                            wellTT.IsOpen = false;
                        }
                    }
                }
            }
        }
    }
}
