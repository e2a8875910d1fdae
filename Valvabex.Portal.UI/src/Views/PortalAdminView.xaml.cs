using System.Windows;
using System.Windows.Controls;
using Valvabex.Portal.UI.ViewModels;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalAdminView : UserControl
    {
        /// <summary>
        /// The connection settings; a password box cannot be bound, so its handler hands the
        /// password on. An untouched box keeps the stored password.
        /// </summary>
        public PortalAdminView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((PortalAdminViewModel)DataContext).Password = ((PasswordBox)sender).SecurePassword;
        }
    }
}
