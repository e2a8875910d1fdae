/*
 * Declares a button used as a plate-map well, styled by its own default style, that asks for no
 * space during layout and exposes a CoordinatesVisibility setting, visible by default.
 */
using System.Windows;

namespace Valvabex.UI.Controls
{
    public class PlateMapWell : System.Windows.Controls.Button
    {
        #region Constructors

        static PlateMapWell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlateMapWell), new System.Windows.FrameworkPropertyMetadata(typeof(PlateMapWell)));
        }

        #endregion


        #region Measure / Arrange

        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            // Children are still measured through the base call, but the well reports a zero
            // desired size, so its parent panel alone decides how large it is.
            return new Size(0, 0);
        }

        #endregion


        #region Dependency properties (public)
        public Visibility CoordinatesVisibility
        {
            get { return (Visibility)GetValue(CoordinatesVisibilityProperty); }
            set { SetValue(CoordinatesVisibilityProperty, value); }
        }

        public static readonly DependencyProperty CoordinatesVisibilityProperty =
            DependencyProperty.Register("CoordinatesVisibility", typeof(Visibility), typeof(PlateMapWell), 
                new PropertyMetadata(Visibility.Visible, OnCoordinatesVisibilityChanged));

        private static void OnCoordinatesVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

    }
}
