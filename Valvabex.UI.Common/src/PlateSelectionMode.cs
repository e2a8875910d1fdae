using System;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Defines the selection type applied to a plate layout for batch editing
    /// </summary>
    public enum PlateSelectionMode
    {
        /// <summary>
        /// The selection mode depend on simple or batch adding process
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Wells that has been selected are single selected. the rest of the wells would be unselected.
        /// </summary>
        Single = 1,

        /// <summary>
        /// Wells that has been selected are added. Wells that has been unselected still unselecteded to the plate.
        /// </summary>
        Append = 2,

        /// <summary>
        /// Wells that has been selected are added.Wells that has been unselected are removed from the plate.
        /// </summary>
        Multi = 3,

        /// <summary>
        /// The selected wells only show their data; editing the selected data does not change them.
        /// </summary>
        FixedSelection = 4,

        /// <summary>
        /// Editing the selected data applies it to the selected wells.
        /// </summary>
        FlexibleSelection = 5
    }
}
