/*
 * List item container whose only behavior is to take its default style from its own type;
 * SourceList creates one for each entry.
 */
using System.Windows;
using System.Windows.Controls;


namespace Valvabex.UI.Controls
{
    public class SourceItem : ListBoxItem
    {
        static SourceItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SourceItem), new FrameworkPropertyMetadata(typeof(SourceItem)));
        }

        public SourceItem()
        {
        }
    }
}
