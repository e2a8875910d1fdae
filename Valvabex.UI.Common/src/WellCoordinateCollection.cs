using System.Collections.Generic;
using System.Linq;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// A set of well positions, looked up by position id; IsPaused holds back notifications during
    /// batch changes.
    /// </summary>
    public class WellCoordinateCollection : CustomObservableCollection<IPosition>, ICoordinateCollection
    {
        public WellCoordinateCollection()
        {
        }

        public WellCoordinateCollection(IEnumerable<IPosition> positions)
            : base(positions)
        {
        }

        /// <summary>
        /// The position with the given id; throws when there is none.
        /// </summary>
        public IPosition this[string positionID]
        {
            get { return this.First(p => p.PositionID == positionID); }
        }

        public bool Contains(string position)
        {
            return this.Any(p => p.PositionID == position);
        }

        public IPosition GetPosition(string position)
        {
            return this.FirstOrDefault(p => p.PositionID == position);
        }

        /// <summary>
        /// Adds the positions, as copies when clone is set; with ignoreDuplicates an id already
        /// held is not added again.
        /// </summary>
        public void AddRange(IEnumerable<IPosition> positions, bool clone, bool ignoreDuplicates)
        {
            foreach (var position in positions.ToList())
            {
                if (ignoreDuplicates && Contains(position.PositionID))
                    continue;
                Add(clone ? (IPosition)position.Clone() : position);
            }
        }
    }
}
