using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// A <see cref="Button"/> to act as a row or column header for the <see cref="PlateMapViewerControl"/>
    /// </summary>
    public class HeaderButton : Button
    {
        static HeaderButton()
        {
            // Points the default style lookup at HeaderButton so its own theme style applies
            // instead of Button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderButton),
                            new FrameworkPropertyMetadata(typeof(HeaderButton)));
        }
    }
}
