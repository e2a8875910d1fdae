using System;
using System.Windows;
using System.Windows.Media;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Zooms and pans an element through its RenderTransform. The element never shrinks below its
    /// own size and its content is never panned past its edges.
    /// </summary>
    public class RenderTransformer
    {
        private readonly UIElement _element;
        private readonly MatrixTransform _transform = new MatrixTransform();

        public RenderTransformer(UIElement element)
        {
            _element = element;
            _element.RenderTransform = _transform;
        }

        public double ScaleX
        {
            get { return _transform.Matrix.M11; }
        }

        public double ScaleY
        {
            get { return _transform.Matrix.M22; }
        }

        /// <summary>
        /// Offset of the transformed content.
        /// </summary>
        public Point Origin
        {
            get { return new Point(_transform.Matrix.OffsetX, _transform.Matrix.OffsetY); }
        }

        /// <summary>
        /// Multiplies the scale by scaleX/scaleY around origin; returns true when the transform
        /// changed.
        /// </summary>
        public bool ZoomTo(Point origin, double scaleX, double scaleY)
        {
            var matrix = _transform.Matrix;
            matrix.ScaleAt(scaleX, scaleY, origin.X, origin.Y);
            if (matrix.M11 < 1 || matrix.M22 < 1)
                matrix = new Matrix(Math.Max(matrix.M11, 1), 0, 0, Math.Max(matrix.M22, 1), matrix.OffsetX, matrix.OffsetY);
            return Apply(matrix);
        }

        public void Pan(double deltaX, double deltaY)
        {
            var matrix = _transform.Matrix;
            matrix.Translate(deltaX, deltaY);
            Apply(matrix);
        }

        public void Reset()
        {
            _transform.Matrix = Matrix.Identity;
        }

        private bool Apply(Matrix matrix)
        {
            var size = _element.RenderSize;
            matrix.OffsetX = Math.Min(0, Math.Max(size.Width * (1 - matrix.M11), matrix.OffsetX));
            matrix.OffsetY = Math.Min(0, Math.Max(size.Height * (1 - matrix.M22), matrix.OffsetY));
            if (matrix == _transform.Matrix)
                return false;
            _transform.Matrix = matrix;
            return true;
        }
    }
}
