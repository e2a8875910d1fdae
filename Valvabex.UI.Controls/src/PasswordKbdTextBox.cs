/*
 * Keeps a templated PasswordBox and the SecurePassword dependency property in step in both
 * directions, and lets a virtual keyboard dialog supply the text. OnApplyTemplate finds the
 * PasswordBox part, hooks its change event and copies any existing SecurePassword into it. Typing
 * then rebuilds SecurePassword, and setting SecurePassword rewrites the box. Equality checks on
 * each side stop the two handlers from echoing a change back and forth.
 */
using Valvabex.Generics.Extensions;
using System.Security;
using System.Windows;
using System.Windows.Controls;
namespace Valvabex.UI.Controls
{
	public class PasswordKbdTextBox : KbdTextBox
{
		#region fields

		private PasswordBox _passwordBox;
		#endregion
		#region ctor
		public PasswordKbdTextBox()
		{
			Command = OpenVirtualKeyboardCommand;
			IsPasswordEnabled = true;
					}

		#endregion ctor
		#region Protected Methods
		protected override  void OnPasswordChanged()
		{
			// designated as a NO OP function
			// Operations performed in   password box password change
		}
		#endregion Protected Methods

		#region override Public methods
		public override  void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Unhook the previous part first so that a reapplied template leaves no handler on a
			// discarded PasswordBox.
			if (_passwordBox != null)
				_passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
			_passwordBox = this.GetTemplateChild<PasswordBox>("PART_Password", false);
			if (_passwordBox != null)
			{
				_passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
				if(SecurePassword != null)
					_passwordBox.Password = SecurePassword.GetString();

			}
		}

		protected override  void OpenVirtualKeyboard(object parameter)
		{
			if (!VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
			{
				var kbdTextBox = parameter as PasswordKbdTextBox;
				var kbdDialog = new KbdDialogService();
				kbdDialog.Show(kbdTextBox, kbdDialogResult =>
				{
					// Text goes to the Text property only when this control's IsPasswordEnabled is
					// false. Otherwise it becomes a new SecurePassword, whose change callback
					// pushes it into the PasswordBox before the text is selected.
					if (kbdDialogResult.Result == true && IsPasswordEnabled == false)
					{
						kbdTextBox.Text = kbdDialog.Text;
					}
					else if (kbdDialogResult.Result == true)
					{
						kbdTextBox.SecurePassword = kbdDialog.Text.ToCharArray().PopulateFrom();
						kbdTextBox._passwordBox.SelectAll();
					}
				});
			}
			}
		#endregion override Public methods
		#region dependency property
		public static readonly    DependencyProperty SecurePasswordProperty =
	DependencyProperty.Register("SecurePassword", typeof(SecureString),

		typeof(PasswordKbdTextBox), new PropertyMetadata(OnSecurePasswordChanged));

		private static void OnSecurePasswordChanged(
			DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var ktb = target as PasswordKbdTextBox;
			if (ktb == null || ktb._passwordBox == null)
				return;
			// Skip the write when the box already holds the same text, as when the change came
			// from typing. A null new value clears the box to an empty string.
			if (e.NewValue != null && ktb._passwordBox.Password == ktb.SecurePassword.GetString())
				return;
			ktb._passwordBox.Password =  (e.NewValue != null ? ktb.SecurePassword.GetString() : "");

		}
		public SecureString SecurePassword
		{
			get { return (SecureString)GetValue(SecurePasswordProperty); }
			set { SetValue(SecurePasswordProperty, value); }
		}
		#endregion dependency property
		#region private methods

		private  void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (_passwordBox != null)
			{
				// Replace SecurePassword only when the contents differ, so the update echoed back
				// from OnSecurePasswordChanged creates no second SecureString.
				if (SecurePassword == null || SecurePassword.GetString() !=  _passwordBox.Password)
				{
					SecurePassword = _passwordBox.Password.ToCharArray().PopulateFrom();
				}
			}
		}
		#endregion private methods
	}
}
