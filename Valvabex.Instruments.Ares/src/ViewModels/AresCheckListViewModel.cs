namespace Valvabex.Instruments.Ares.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Valvabex.UI.ViewModels;

    /// <summary>
    /// The things the operator confirms before an extraction starts: the positions in use and
    /// the method.
    /// </summary>
    public class ExtractionCheckList
    {
        public ExtractionCheckList(string positions, string protocolName)
        {
            Items = new List<string>
            {
                "Cartridges, plungers and elution tubes are loaded at positions " + positions,
                "The samples are in the cartridges for the method " + protocolName,
                "Cartridge seals are removed and elution tubes are open"
            };
        }

        public List<string> Items { get; private set; }
    }

    /// <summary>Checklist shown in a dialog; its confirmed items go into the run report.</summary>
    public class AresCheckListViewModelBase : CheckListViewModel
    {
        public AresCheckListViewModelBase(IEnumerable<string> items)
            : base(items)
        {
        }

        public ChecklistItem[] ToChecklistItems
        {
            get { return CheckListItems.Select(i => new ChecklistItem { Name = i.Message, IsConfirmed = i.IsConfirmed }).ToArray(); }
        }
    }

    public class AresCheckListViewModel : AresCheckListViewModelBase
    {
        public AresCheckListViewModel(AresViewModelBase owner, ExtractionCheckList checkList)
            : base(checkList.Items)
        {
            Owner = owner;
        }

        public AresViewModelBase Owner { get; private set; }

        public ValidationStatus Status { get; private set; }

        /// <summary>Sets the checklist's status and whether items must be ticked in order.</summary>
        public void UpdateCheckListItems(ValidationStatus status, bool mustCheckItemsOrder)
        {
            Status = status;
            MustCheckItemsOrder = mustCheckItemsOrder;
        }
    }
}
