using System.Windows;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Keyboard text box for a barcode scanner that types like a keyboard: the Enter the scanner
    /// sends at the end of a code pushes the text to its binding and selects it, so the next scan
    /// replaces it.
    /// </summary>
    public class BarcodeScannerKbdTextBox : KbdTextBox
    {
        static BarcodeScannerKbdTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BarcodeScannerKbdTextBox), new FrameworkPropertyMetadata(typeof(KbdTextBox)));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Enter)
            {
                var binding = GetBindingExpression(TextProperty);
                if (binding != null)
                    binding.UpdateSource();
                SelectAll();
                e.Handled = true;
            }
        }
    }
}
