using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// A set of well positions, looked up by position id. While IsPaused is set no change is
    /// notified; clearing it notifies one Reset.
    /// </summary>
    public class WellCoordinateCollection : ObservableCollection<IPosition>, ICoordinateCollection
    {
        private bool _isPaused;

        public WellCoordinateCollection()
        {
        }

        public WellCoordinateCollection(IEnumerable<IPosition> positions)
            : base(positions)
        {
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                if (_isPaused == value)
                    return;
                _isPaused = value;
                if (!value)
                {
                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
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

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_isPaused)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_isPaused)
                base.OnPropertyChanged(e);
        }
    }
}
