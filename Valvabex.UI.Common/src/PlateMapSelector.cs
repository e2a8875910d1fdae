/*
 * Declares a button whose look comes from a default style keyed to its own type; it adds no
 * behaviour.
 */
namespace Valvabex.UI.Controls
{
    public class PlateMapSelector : System.Windows.Controls.Button
    {
        #region Constructors

        static PlateMapSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlateMapSelector), new System.Windows.FrameworkPropertyMetadata(typeof(PlateMapSelector)));
        }

        #endregion
    }
}
