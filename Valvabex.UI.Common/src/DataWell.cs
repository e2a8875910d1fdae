using System.Windows;
using System.Windows.Controls;
using Valvabex.UI.Common;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// A <see cref="Button"/> representing a region on the <see cref="PlateMapViewerControl"/> grid.
    /// This represents a grid cell which can contains information
    /// </summary>
    public class DataWell : Button
    {
        /// <summary>
        /// Well is read-only to outside callers; only code holding this key, through the internal
        /// setter, can change it.
        /// </summary>
        private static readonly DependencyPropertyKey WellPropertyKey;
        /// <summary>
        /// Identofied the <see cref="DataWell.Well"/> dependency property
        /// </summary>
        public static readonly DependencyProperty WellProperty;
        /// <summary>
        /// Identifies the <see cref="UserSelectionTemplateProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty UserSelectionTemplateProperty;

        static DataWell()
        {
            WellPropertyKey = DependencyProperty.RegisterReadOnly("Well", typeof(WellContent), typeof(DataWell),
                new FrameworkPropertyMetadata());

            WellProperty = WellPropertyKey.DependencyProperty;

            UserSelectionTemplateProperty = DependencyProperty.Register("UserSelectionTemplate", typeof(DataTemplate), typeof(DataWell),
                new PropertyMetadata());

            // Makes the theme style keyed on DataWell apply instead of the inherited Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataWell),
                            new FrameworkPropertyMetadata(typeof(DataWell)));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure still runs so the template's children get measured; only the size
            // reported upward is zero.
            base.MeasureOverride(constraint);
            // always measure the datawell as small, but rely on the row/column
            // header buttons and surrounding parents to handle layout correctly
            return new Size(0, 0);
        }

        /// <summary>
        /// Gets the <see cref="WellContent"/> associated with this <see cref="DataWell"/>
        /// </summary>
        public WellContent Well
        {
            get { return (WellContent)GetValue(WellProperty); }
            // Must go through the key, because calling SetValue with WellProperty throws for a
            // read-only property.
            internal set { SetValue(WellPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> used in the <see cref="SelectionBorder"/> 
        /// to show the users current selection
        /// </summary>
        public DataTemplate UserSelectionTemplate
        {
            get { return (DataTemplate)GetValue(UserSelectionTemplateProperty); }
            set { SetValue(UserSelectionTemplateProperty, value); }
        }
    }
}
