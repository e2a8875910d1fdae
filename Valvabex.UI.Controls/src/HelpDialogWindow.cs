namespace Valvabex.UI.Controls
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for HelpDialogWindow.xaml.
    /// </summary>
    public class HelpDialogWindow : DialogWindow
    {
        #region Constructors

        /// <summary>
        /// Initializes the <see cref="HelpDialogWindow"/> static.
        /// </summary>
        static HelpDialogWindow()
        {
            // Picks the theme style keyed on HelpDialogWindow rather than the DialogWindow style.
            // All behaviour comes from DialogWindow.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpDialogWindow),
                new FrameworkPropertyMetadata(typeof(HelpDialogWindow)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpDialogWindow"/> class.
        /// </summary>
        public HelpDialogWindow()
        {
        }

        #endregion Constructors
    }
}
