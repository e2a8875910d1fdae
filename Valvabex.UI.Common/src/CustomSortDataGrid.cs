using System.Windows.Controls;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// The data grid of the report lists; a click on a column header sorts by that column, a second
    /// click reverses the order. Its look comes from the CustomSortDataGrid* keys of ResourceKeys.
    /// </summary>
    public class CustomSortDataGrid : DataGrid
    {
        public CustomSortDataGrid()
        {
            CanUserSortColumns = true;
        }
    }
}
