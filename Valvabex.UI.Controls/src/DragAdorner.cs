/*
 * Builds a floating image of a UI element for dragging and moves it by an offset. The constructor
 * paints a rectangle, at least the given minimum size, with a VisualBrush of the element. It wraps
 * that rectangle in a DragContainer, the adorner's one visual child, whose SourceOperation and
 * TargetOperation are bound to the adorner's own properties. Setting DeltaX or DeltaY asks the
 * enclosing AdornerLayer to refresh, and the layer then calls GetDesiredTransform to shift the
 * image by that offset. CleanUp takes the adorner back out of its layer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valvabex.UI.Controls
{
    public class DragAdorner : Adorner
    {
        #region Fields

        /// <summary>
        /// Offset of the drag image from the adorned element, in device-independent units, applied
        /// as a translation in GetDesiredTransform.
        /// </summary>
        private double _deltaX;
        private double _deltaY;
        private readonly UIElement _adornedElement;
        /// <summary>
        /// The adorner's single visual child, built once in the constructor and never replaced.
        /// </summary>
        private readonly DragContainer _child;
        #endregion

        #region Constructors

        /// <summary>
        /// minWidth and minHeight are lower bounds on the image size, so an element that is not yet
        /// laid out or is thinner than 40 units still gives a visible drag image.
        /// </summary>
        public DragAdorner(
            UIElement adornedElement,
            double minWidth = 0.0,
            double minHeight = 40.0) : base(adornedElement)
        {
            Rectangle rect = new Rectangle();

            UIElement parent = null;
            // A FrameworkElement supplies ActualWidth, ActualHeight and a logical Parent; any
            // other UIElement falls back to RenderSize and has no parent here.
            if (!(adornedElement is FrameworkElement element))
            {
                rect.Width = adornedElement.RenderSize.Width;
                rect.Height = adornedElement.RenderSize.Height;
            }
            else
            {
                rect.Width = element.ActualWidth;
                rect.Height = element.ActualHeight;

                parent = element.Parent as UIElement;
            }

            // Example: an element 120 wide and 24 high with the default bounds gives a 120 by 40
            // rectangle.
            rect.Width = System.Math.Max(rect.Width, minWidth);
            rect.Height = System.Math.Max(rect.Height, minHeight);

            Point origin = new Point(0, 0);
            // This is the element's origin in its parent's coordinates, or (0,0) when there is no
            // UIElement parent and the element is measured against itself; it becomes the top-left
            // corner of the brush's viewbox.
            Point repOrigin = adornedElement.TranslatePoint(origin, parent ?? adornedElement);

            // Absolute viewbox units make the Rect a region in device-independent units rather
            // than fractions of the content's bounds.
            rect.Fill = new VisualBrush(adornedElement)
            {
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(repOrigin, new Size(rect.Width, rect.Height))
            };

            _adornedElement = adornedElement;
            _child = new DragContainer
            {
                Content = rect
            };
            // Both bindings use this adorner as their source, so later changes to SourceOperation
            // or TargetOperation reach the container with no further code.
            _child.SetBinding(
                DragContainer.SourceOperationProperty,
                new Binding("SourceOperation") { Source = this });
            _child.SetBinding(
                DragContainer.TargetOperationProperty,
                new Binding("TargetOperation") { Source = this });
            // Caching the child as a bitmap lets the layer move it by transform without
            // re-rendering the visual brush content each time.
            _child.CacheMode = new BitmapCache();
        }
        #endregion

        #region Public Methods

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The translation comes first in the group, so it is applied before the layer's own
            // placement; DeltaX 10 and DeltaY 5 draw the image 10 units right of and 5 below the
            // adorned element.
            return new GeneralTransformGroup()
            {
                Children = { new TranslateTransform(DeltaX, DeltaY), base.GetDesiredTransform(transform) }
            };
        }

        #endregion

        #region Layout Methods

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child is arranged only while the adorner has no width yet, which is the first
            // arrange pass; later movement comes from GetDesiredTransform, not from arranging
            // again.
            if (ActualWidth < 1)
            {
                _child.Arrange(new Rect(finalSize));
            }

            Panel.SetZIndex(_child, 100);
            return finalSize;
        }

        #endregion //Layout Methods

        #region Visual Tree

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns the container for any index because VisualChildrenCount reports exactly one
        /// child.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        #endregion

        #region Public Properties

        public double DeltaX
        {
            get { return _deltaX; }
            // Each set triggers UpdatePosition, so changing both DeltaX and DeltaY causes two
            // layer updates.
            set
            {
                _deltaX = value;
                UpdatePosition();
            }
        }

        public double DeltaY
        {
            get { return _deltaY; }
            set
            {
                _deltaY = value;
                UpdatePosition();
            }
        }


        public static readonly DependencyProperty SourceOperationProperty =
            DependencyProperty.Register(
                "SourceOperation",
                typeof(DragDropOperation),
                typeof(DragAdorner),
                new PropertyMetadata(OnSourceOperationChanged));

        private static void OnSourceOperationChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public DragDropOperation SourceOperation
        {
            get { return (DragDropOperation)GetValue(SourceOperationProperty); }
            set { SetValue(SourceOperationProperty, value); }
        }

        public static readonly DependencyProperty TargetOperationProperty =
            DependencyProperty.Register(
                "TargetOperation",
                typeof(DragDropOperation),
                typeof(DragAdorner),
                new PropertyMetadata(OnTargetOperationChanged));

        private static void OnTargetOperationChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public DragDropOperation TargetOperation
        {
            get { return (DragDropOperation)GetValue(TargetOperationProperty); }
            set { SetValue(TargetOperationProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// When the adorner is not in an AdornerLayer nothing happens, so calling this again after
        /// removal has no effect.
        /// </summary>
        public void CleanUp()
        {
            if (Parent is AdornerLayer layer)
            {
                layer.Remove(this);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Outside a layer the new offset is only stored; it takes effect when a layer next asks
        /// for the desired transform.
        /// </summary>
        private void UpdatePosition()
        {
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(AdornedElement);
            }
        }

        #endregion
    }
}
