using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Valvabex.UI.Common.Extensions;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// The content of one well, with the well's position.
    /// </summary>
    public class WellContent : IPositionedItem, INotifyPropertyChanged
    {
        private object _content;

        public WellContent(string positionID, object content)
        {
            Position = new WellCoordinate(positionID);
            _content = content;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IPosition Position { get; set; }

        public WellCoordinate WellCoordinate
        {
            get { return Position as WellCoordinate; }
        }

        public object Content
        {
            get { return _content; }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Content"));
                }
            }
        }
    }

    /// <summary>
    /// The wells of a plate, looked up by position id.
    /// </summary>
    public class WellContentCollection : ObservableCollection<IPositionedItem>, IWellCollection
    {
        /// <summary>
        /// The selected wells' contents as tab-separated text; the contents convert themselves
        /// (ITransferData).
        /// </summary>
        public string ExportToString(WellCoordinateCollection selectedWells)
        {
            return this.ExportToString(selectedWells, null);
        }

        /// <summary>
        /// Pastes tab-separated text onto the wells from the selected coordinates on.
        /// </summary>
        public void ImportFromString(string data, WellCoordinateCollection coordinates)
        {
            this.ImportFromString(data, coordinates, null);
        }

        public IPositionedItem this[string position]
        {
            get { return GetItem(position); }
        }

        public IPositionedItem GetItem(string position)
        {
            return this.FirstOrDefault(w => w.Position.PositionID == position);
        }

        public bool Contains(string position)
        {
            return this.Any(w => w.Position.PositionID == position);
        }
    }

    /// <summary>
    /// Read-only view of a WellContentCollection.
    /// </summary>
    public class ReadonlyWellContentCollection : ReadOnlyObservableCollection<IPositionedItem>, IWellCollection
    {
        public ReadonlyWellContentCollection(WellContentCollection wells)
            : base(wells)
        {
        }

        public IPositionedItem this[string position]
        {
            get { return GetItem(position); }
        }

        public IPositionedItem GetItem(string position)
        {
            return this.FirstOrDefault(w => w.Position.PositionID == position);
        }

        public bool Contains(string position)
        {
            return this.Any(w => w.Position.PositionID == position);
        }
    }
}
