/*
 * Lays its children out around an ellipse that fills the panel. Measuring records the largest
 * child width and height in the fields, and arranging reads them to shrink the ellipse so every
 * child stays inside; arranging therefore relies on the measure pass having run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    public class EllipsePanel : Panel
    {
        #region Private Fields
        double _childMaxHeight;
        double _childMaxWidth;
        #endregion // Private Fields

        #region Public Methods
        /// <summary>
        /// Takes all the space offered, reporting an unbounded side as 0, and leaves the child
        /// maximums for ArrangeOverride.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _childMaxHeight = _childMaxWidth = 0.0;

            // Measure each of the Children
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                _childMaxWidth = Math.Max(_childMaxWidth, child.DesiredSize.Width);
                _childMaxHeight = Math.Max(_childMaxHeight, child.DesiredSize.Height);
            }

            if (double.IsInfinity(availableSize.Height) && double.IsInfinity(availableSize.Width))
                return new Size();
            else
                return new Size(double.IsInfinity(availableSize.Width) ? 0.0 : availableSize.Width,
                                double.IsInfinity(availableSize.Height) ? 0.0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Children are placed by their top-left corner, so the path is inset by the largest
            // child. Example: a 200x100 panel with a largest child of 20x20 and four children
            // gives radii 90 and 40 and corners at (180,40), (90,80), (0,40) and (90,0), stepping
            // clockwise on screen because Y grows downward.
            double halfWidth = (finalSize.Width - 1.0*_childMaxWidth)/2.0;
            double halfHeight = (finalSize.Height - 1.0*_childMaxHeight)/2.0;

            double deltaPhi = (Math.PI / 180) * (360.0 / Children.Count);
            double phi = 0.0;
            Point childLocation = new Point();
            foreach (UIElement child in Children)
            {
                childLocation.X = halfWidth*(1.0 + Math.Cos(phi));
                childLocation.Y = halfHeight*(1.0 + Math.Sin(phi));
                phi += deltaPhi;
                Rect locationAndSize = new Rect(childLocation, child.DesiredSize);
                child.Arrange(locationAndSize);
            }

            return finalSize;
        }
        #endregion // Public Methods
    }
}
