using System.Windows;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.Instruments.Ares.Controls
{
    /// <summary>
    /// Implements an extension to the common dialog provider, to
    /// fetch application-specific dialog styles.
    /// </summary>
    public class AresDialogsProvider : DialogsProvider
    {
        /// <summary>
        /// Prepare a dialog style according to the dialog status and data context.
        /// </summary>
        /// <param name="status">Dialog operation status code to be executed.</param>
        /// <param name="dataContext">The dialog object data context.</param>
        /// <returns>A dialog style to be applied.</returns>
        public override Style PrepareDialogStyle(DialogStatus status, object dataContext)
        {
            // The running-protocol view model takes a special style whatever the status code is;
            // every other data context falls back to the common provider.
            if (dataContext is Valvabex.Instruments.Ares.ViewModels.MethodRunningViewModel)
            {
                // This is null unless it is set, for example in XAML, because the property is
                // registered with no default value.
                return ProtocolRunningDialogStyle;
            }
            return base.PrepareDialogStyle(status, dataContext);
        }

        ///<summary>
        /// Gets or sets the protcol running dialog style dependency property.
        ///</summary>
        public Style ProtocolRunningDialogStyle
        {
            get { return (Style)GetValue(ProtocolRunningDialogStyleProperty); }
            set { SetValue(ProtocolRunningDialogStyleProperty, value); }
        }

        ///<summary>
        /// Defines the dependency property for easy property binding.
        ///</summary>
        public static readonly DependencyProperty ProtocolRunningDialogStyleProperty =
            DependencyProperty.Register("ProtocolRunningDialogStyle", typeof(Style), typeof(AresDialogsProvider), new PropertyMetadata());
    }
}
