using Valvabex.Security.Accounts;
using System.Security;
namespace Valvabex.UI.Controls
{
	/// <summary>
	/// Represents the context for a login dialog.
	/// </summary>
	public class LoginDialogContext
{
		/// <summary>
		/// default constructor
		/// </summary>
		public LoginDialogContext()
		{
}
		/// <summary>
		/// Creates a context with the given title, message and roles to assert.
		/// </summary>
		public LoginDialogContext(string title, string message, ValvabexRoles assertRoles)
		{
			// Password, UserName and UserComment are not set here; they are filled in by the
			// dialog.
			Title = title;
			Message = message;
			AssertRoles = assertRoles;
}
		/// <summary>
		/// Gets or sets the title of the login window that is displayed to the user.
		/// </summary>
		public string Title{ get; set; }
		/// <summary>
		/// Gets or sets the message displayed with the login window for the user.
		/// </summary>
		public string Message{ get; set; }
		/// <summary>
		/// Gets or sets the User's password.
		/// </summary>
		public SecureString Password{ get; set; }
		/// <summary>
		/// Gets or sets the User's Login Name
		/// </summary>
		public string UserName{ get; set; }
		/// <summary>
		/// Gets or sets any user comments that are applicable 
		/// </summary>
		public string UserComment{ get; set; }
		/// <summary>
		/// Gets or sets whether the User comments are shown in the login window 
		/// </summary>
		public bool IsUserCommentVisible{ get; set; }
		/// <summary>
		/// Gets the ValvabexRoles that should be asserted during Login.
		/// </summary>
		public ValvabexRoles AssertRoles{ get; set; }
}
}
