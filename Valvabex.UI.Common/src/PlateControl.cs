using System;
using System.Windows;
using System.Windows.Controls;
using Valvabex.UI.Common;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// A DataPlate on which the user selects wells: a click on a well makes it the UserSelection,
    /// which is shown as the plate's Selection and raises UserSelectionChanged.
    /// </summary>
    public class PlateControl : DataPlate
    {
        public static readonly DependencyProperty UserSelectionProperty =
            DependencyProperty.Register("UserSelection", typeof(WellCoordinateCollection), typeof(PlateControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUserSelectionChanged));

        static PlateControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlateControl), new FrameworkPropertyMetadata(typeof(DataPlate)));
        }

        public event EventHandler<UserSelectionChangedEventArgs> UserSelectionChanged;

        public WellCoordinateCollection UserSelection
        {
            get { return (WellCoordinateCollection)GetValue(UserSelectionProperty); }
            set { SetValue(UserSelectionProperty, value); }
        }

        protected override void OnWellButtonClicked(Button button, RoutedEventArgs e)
        {
            base.OnWellButtonClicked(button, e);
            UserSelection = new WellCoordinateCollection { ClickedWell };
        }

        private static void OnUserSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plate = (PlateControl)d;
            plate.Selection = e.NewValue as WellCoordinateCollection;
            plate.UserSelectionChanged?.Invoke(plate, new UserSelectionChangedEventArgs(e.OldValue as WellCoordinateCollection));
        }
    }
}
