using System.Windows;
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Controls
{
    /// <summary>
    /// Interaction logic for ItemContent.xaml
    /// </summary>
    public partial class ItemContent : UserControl
    {
        ///<summary>
        ///Content changed event, listening to DataContext changes.
        ///</summary>
        public event RoutedEventHandler ContentChanged
        {
            add { AddHandler(ContentChangedEvent, value); }
            remove { RemoveHandler(ContentChangedEvent, value); }
        }

        /// <summary>
        /// Constructor for this component class.
        /// </summary>
        public ItemContent()
        {
            InitializeComponent();
            // DataContext is watched on the inner presenter, not on this control, so changes
            // pushed into the presented view also reach listeners.
            view.DataContextChanged += View_DataContextChanged;
        }

        /// <summary>
        /// DataContext changed event handler, which raises ContentChanged event,
        /// in order to notify parent component.
        /// </summary>
        /// <param name="sender">The sender object which raised the event.</param>
        /// <param name="e">Dependency property changed event arguments.</param>
        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event bubbles, so a parent can handle ContentChanged from any ItemContent below
            // it without subscribing to each one.
            RaiseEvent(new RoutedEventArgs(ContentChangedEvent));
        }

        /// <summary>
        /// Definition of content changed event, which will notify the parent
        /// component that the DataContext is changed.
        /// </summary>
        public static RoutedEvent ContentChangedEvent =
            EventManager.RegisterRoutedEvent("ContentChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ItemContent));
    }
}
