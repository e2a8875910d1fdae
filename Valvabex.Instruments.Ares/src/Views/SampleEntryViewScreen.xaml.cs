/*
 * Handles Enter-key navigation on the sample entry screen. When Enter is released in a non-empty,
 * editable text box, focus moves to the next empty editable text box in the same panel whose
 * KeyboardFocusManager priority is higher. If there is none, the view model's
 * MoveToNextItemCommand advances to the next item. A field that gains focus with text already in
 * it has that text selected, so typing replaces it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvabex.Instruments.Ares.ViewModels;
using Valvabex.UI.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class SampleEntryViewScreen : UserControl
    {
        public SampleEntryViewScreen()
        {
            InitializeComponent();
        }

        void StackPanel_KeyUp(object sender, KeyEventArgs e)
        {
            var stackPanel = sender as Panel;
            var text = e.OriginalSource as TextBox;

            // Panels with fewer than two children get no Enter-key navigation; the sender is used
            // as a Panel.
            if (stackPanel.Children.Count < 2)
                return;

            if (e.Key == Key.Return && text != null && !string.IsNullOrEmpty(text.Text) && text.IsReadOnly == false)
            {
                var priority = KeyboardFocusManager.GetPriority(text);
                // For example, from a box with priority 2, where priority 3 is filled and priority
                // 5 is empty, focus goes to priority 5.
                var nextTextBox = FindNextEmptyInputField(stackPanel, priority);
                if (nextTextBox != null)
                {
                    nextTextBox.Focus();
                }
                else
                {
                    var sampleEntryViewModel = DataContext as SampleEntryViewModel;
                    if (sampleEntryViewModel.MoveToNextItemCommand.CanExecute(null))
                    {
                        sampleEntryViewModel.MoveToNextItemCommand.Execute(null);
                        //if the next item is populated and focused in the last step, select all so user can enter a new value
                        TextBox txtBox = Keyboard.FocusedElement as TextBox;
                        if (txtBox != null && !string.IsNullOrEmpty(txtBox.Text))
                            txtBox.SelectAll();
                    }
                }
            }
        }

        private TextBox FindNextEmptyInputField(Panel panel, int order)
        {
            // Takes the TextBoxes that GetChildren returns for the panel, drops read-only ones and
            // sorts them by focus priority, so the loop below returns the empty box with the
            // lowest priority above order.
            var collection = panel.GetChildren(p => (p as TextBox) != null, true).Select(p => p as TextBox).Where(p => !p.IsReadOnly).OrderBy(p => KeyboardFocusManager.GetPriority(p));
            if (!collection.Any())
                return null;

            foreach (var txtBox in collection.Where(t => !t.IsReadOnly))
            {
                if (string.IsNullOrEmpty(txtBox.Text) && KeyboardFocusManager.GetPriority(txtBox) > order)
                {
                    return txtBox;
                }
            }
            
            return null;
        }

        private void Sampleid_GotFocus(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                //if populated when GotFocus then select all so user can enter a new value
                if(!string.IsNullOrEmpty(txtBox.Text))
                    txtBox.SelectAll();
            }
        }
    }
}
