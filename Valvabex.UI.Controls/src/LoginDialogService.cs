using Valvabex.Security;
using Valvabex.Security.Accounts;
using Valvabex.UI.Controls.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
namespace Valvabex.UI.Controls
{
	/// <summary>
	/// Service for displaying login Dialog 
	/// </summary>
	public static class LoginDialogService
	{
		/// <summary>
		/// Resource Key for the login content template
		/// </summary>
		private static ComponentResourceKey _loginTemplateKey;
		public static ComponentResourceKey LoginTemplateKey
		{
			get {
				return _loginTemplateKey;
			}
		}

		/// <summary>
		/// Resource Key for the login window styling
		/// </summary>
		private static ComponentResourceKey _loginWindowStyleKey;

		public static ComponentResourceKey LoginWindowStyleKey
		{
			get
			{
				return _loginWindowStyleKey;
			}
		}

		public static char  PasswordChar
	{
			get; set;
		}
		public static string UserNameLabel
		{
			get; set;

		}
		public static string PasswordLabel
		{
			get; set;

		}
		public static string UserCommentLabel
		{
			get; set;

		}
		/// <summary>
		/// Initializes the resource keys and the default labels.
		/// </summary>
		static LoginDialogService()
		{
	_loginTemplateKey = new ComponentResourceKey(typeof(LoginDialogService), "LoginTemplateKey");
_loginWindowStyleKey = new ComponentResourceKey(typeof(LoginDialogService), "LoginWindowStyleKey");

			// These defaults are static and shared by every dialog, so changing them affects all
			// later dialogs.
			PasswordChar = '#';
			PasswordLabel = "Password";
			UserNameLabel = "User name";
			UserCommentLabel = "Notes";

		}

		/// <summary>
		/// Prompts the User with the specified message and assertion roles.
		/// default assert role is ValvabexRoles.None
		/// </summary>
		/// <param name="title"> title displayed in the dialogBox </param>
		/// <param name="message"> message display to the dialogbox user </param>
		/// <param name="assertRoles"> roles to evaluate  User against when login</param>
		/// <param name="owner"> window that will show this dialog. </param>
		/// <returns> true on login success, false on failure </returns>
		public static bool ShowLoginDialog(string title, string message, ValvabexRoles assertRoles = ValvabexRoles.None, Window owner = null)
		{
			DialogWindow loginDialog = CreateDialogWindow( owner);
			var loginContext = new LoginDialogContext() { Message = message, AssertRoles = assertRoles, Title = title };
			return DoLogin(loginDialog, loginContext);
		}

		/// <summary>
		/// Shows the login dialog.
		/// </summary>
		/// <param name="loginContext">The login dialog context.</param>
		/// <returns></returns>
		public static bool ShowLoginDialog(LoginDialogContext loginContext)
		{
            // This overload never passes an owner, so the dialog falls back to the main window
            // when there is an application.
            return DoLogin(CreateDialogWindow(null), loginContext);
		}

		/// <summary>
		/// core function to perform Dialog activities
		/// </summary>
		/// <param name="dw"> Dialogbox to open</param>
		/// <param name="loginContext"> Dialog context to pass</param>
		/// <returns></returns>
		private static bool DoLogin(DialogWindow dw, LoginDialogContext loginContext)
		{
			// The owner's opacity is saved before dimming so it can be restored after the modal
			// dialog closes, whatever value it had.
			double opacity = dw.Owner != null ? dw.Owner.Opacity : 1.0;
			if (dw.Owner != null)
				dw.Owner.Opacity = 0.7;

			dw.Title = loginContext.Title;
			dw.Content = loginContext;
			// The dialog edits this context in place, so UserName and Password are read from it
			// after ShowDialog returns.
			bool? result = dw.ShowDialog();
			if (dw.Owner != null)
				dw.Owner.Opacity = opacity;


			// A cancelled or closed dialog (false or null) never reaches authentication and counts
			// as failure.
			if (result == true)
			{
				bool isSuccess = false;
				try
				{
					LoginDialog loginService = new LoginDialog(loginContext.AssertRoles);
					// The first credential field is always passed as an empty string; only the
					// user name and password come from the dialog.
					Security.LoginCredentials loginCredentials = new Security.LoginCredentials(string.Empty, loginContext.UserName, loginContext.Password);
					// Any result other than LoginErrorCodes.Success, including a role assertion
					// failure, is reported as false.
					isSuccess = loginService.Authenticate(loginCredentials) == LoginErrorCodes.Success;
				}
				catch (Exception)
				{
					isSuccess = false;
				}
				return isSuccess;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Creates the dialog window that hosts the login template.
		/// </summary>
		private static DialogWindow CreateDialogWindow( Window owner)
		{
			// Create a new Dialog
			DialogWindow dw = new DialogWindow();
			dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Application app = Application.Current;
			// An explicit owner takes precedence; otherwise the application's main window is used,
			// and with no application the dialog has no owner.
			if (owner != null)
				dw.Owner = owner;
			else if (app != null)
				dw.Owner = app.MainWindow;

			// Set up the look of the Dialog
			if (app != null)
			{
				// TryFindResource returns null when the key is not found, leaving the default
				// template and style in place.
				dw.ContentTemplate = app.TryFindResource(LoginTemplateKey) as DataTemplate;
				dw.Style = app.TryFindResource(LoginWindowStyleKey) as Style;
			}
			return dw;
		}
	}
}
