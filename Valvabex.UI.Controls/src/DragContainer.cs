/*
 * A content control that carries a pair of DragDropOperation values, SourceOperation and
 * TargetOperation, alongside whatever it displays. DragAdorner wraps its drag image in one and
 * binds both properties to its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    public class DragContainer : ContentControl
    {
        public static readonly DependencyProperty SourceOperationProperty =
            DependencyProperty.Register(
                "SourceOperation", typeof(DragDropOperation), typeof(DragContainer),
                new PropertyMetadata());

        public static readonly DependencyProperty TargetOperationProperty =
            DependencyProperty.Register(
                "TargetOperation", typeof(DragDropOperation), typeof(DragContainer),
                new PropertyMetadata());

        #region Constructors

        /// <summary>
        /// Points the default style key at DragContainer itself, so its look comes from a theme
        /// style keyed by this type rather than from the ContentControl style.
        /// </summary>
        static DragContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DragContainer), new FrameworkPropertyMetadata(typeof(DragContainer)));
        }

        #endregion

        #region Properties

        public DragDropOperation SourceOperation
        {
            get { return (DragDropOperation)GetValue(SourceOperationProperty); }
            set { SetValue(SourceOperationProperty, value); }
        }

        public DragDropOperation TargetOperation
        {
            get { return (DragDropOperation)GetValue(TargetOperationProperty); }
            set { SetValue(TargetOperationProperty, value); }
        }

        #endregion
    }
}
