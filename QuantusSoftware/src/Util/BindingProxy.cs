using System.Windows;

namespace Valvabex.Instruments.DataLogger.Util
{
    /// <summary>
    /// A Freezable placed in resources inherits the DataContext, so elements outside the visual
    /// tree, such as DataGrid columns, can bind through Data.
    /// </summary>
    class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override to create new instances when it is cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return (object)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

// Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
