namespace Valvabex.UI.Controls
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for BusyDialogWindow.xaml.
    /// </summary>
    public class BusyDialogWindow : DialogWindow
    {
        #region Constructors

        /// <summary>
        /// Initializes the <see cref="BusyDialogWindow"/> static.
        /// </summary>
        static BusyDialogWindow()
        {
            // Picks the theme style keyed on BusyDialogWindow rather than the DialogWindow style.
            // All behaviour comes from DialogWindow.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyDialogWindow),
                new FrameworkPropertyMetadata(typeof(BusyDialogWindow)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BusyDialogWindow"/> class.
        /// </summary>
        public BusyDialogWindow()
        {
        }

        #endregion Constructors
    }
}
