/*
 * A list of three localized checklist strings for clean-up, added in constructor order, used like
 * any List<string>.
 */
using Valvabex.Instruments.Ares.Properties;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares.ViewModels
{
    public class CleanUpCheckList : List<string>
    {
        public CleanUpCheckList()
        {
            Add(Resources.CleanupCartridgesArePresent);
            Add(Resources.CleanupPlungersAreNotPresent);
            Add(Resources.CleanupDeckTray);
        }
    }
}
