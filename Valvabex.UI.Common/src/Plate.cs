/*
 * Plate<T> fills a grid of wells through Populate<T>, listens to each well content that raises
 * PropertyChanged, and keeps two sets of positions: the user's selection and the run selection.
 * Both replacing UserSelection and adding to, removing from or resetting it lead to
 * OnWellSelectionChanged, which raises HasUserSelection. Subclasses react by overriding
 * OnWellSelectionChanged and OnWellItemPropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Valvabex.UI.Common.Extensions;
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// View model of a plate whose wells each hold a T. UserSelection holds the wells the user
    /// selected; a change of it runs OnWellSelectionChanged, a change inside a well's content runs
    /// OnWellItemPropertyChanged.
    /// </summary>
    public class Plate<T> : ViewModelBase where T : class, new()
    {
        private WellCoordinateCollection _userSelection;
        private WellCoordinateCollection _runSelection;
        private bool _isUserSelectingWells;

        public Plate(int rowsCount, int columnsCount)
        {
            Rows = rowsCount;
            Columns = columnsCount;
            Wells = new WellContentCollection();
            Wells.Populate<T>(rowsCount, columnsCount);
            foreach (var well in Wells)
            {
                // Only contents that implement INotifyPropertyChanged are hooked; other contents
                // are skipped without error.
                var notifying = well.Content as INotifyPropertyChanged;
                if (notifying != null)
                    notifying.PropertyChanged += (s, e) => OnWellItemPropertyChanged(s, e);
            }
            // Going through the setter hooks CollectionChanged and calls the virtual
            // OnWellSelectionChanged, so a derived override runs here, before the derived
            // constructor body.
            UserSelection = new WellCoordinateCollection();
        }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        public WellContentCollection Wells { get; private set; }

        public IEnumerable<T> WellsContent
        {
            // A well whose content is not a T yields null here instead of being skipped.
            get { return Wells.Select(w => w.Content as T); }
        }

        public WellCoordinateCollection UserSelection
        {
            get { return _userSelection; }
            set
            {
                // Returning on the same reference keeps the handler from being attached twice.
                if (_userSelection == value)
                    return;
                // Detaching from the old collection stops its later changes from reaching this
                // plate.
                if (_userSelection != null)
                    _userSelection.CollectionChanged -= UserSelectionCollectionChanged;
                _userSelection = value;
                if (_userSelection != null)
                    _userSelection.CollectionChanged += UserSelectionCollectionChanged;
                OnPropertyChanged("UserSelection");
                OnWellSelectionChanged();
            }
        }

        public IEnumerable<IPositionedItem> UserSelectionWells
        {
            // A null selection gives an empty sequence, so Selection is never given null.
            get { return UserSelection == null ? Enumerable.Empty<IPositionedItem>() : Wells.Selection(UserSelection); }
        }

        public IEnumerable<T> UserSelectionContent
        {
            get { return UserSelectionWells.Select(w => w.Content as T); }
        }

        public bool HasUserSelection
        {
            // False both for a null selection and for an empty one.
            get { return UserSelection != null && UserSelection.Count > 0; }
        }

        /// <summary>
        /// Set by the view while the user is dragging out a selection.
        /// </summary>
        public bool IsUserSelectingWells
        {
            get { return _isUserSelectingWells; }
            set
            {
                if (_isUserSelectingWells != value)
                {
                    _isUserSelectingWells = value;
                    OnPropertyChanged("IsUserSelectingWells");
                }
            }
        }

        /// <summary>
        /// The wells a run is made on.
        /// </summary>
        public WellCoordinateCollection RunSelection
        {
            get { return _runSelection; }
            set
            {
                // Only replacing the collection raises a notification; changes to its items are
                // not watched, unlike UserSelection.
                if (_runSelection != value)
                {
                    _runSelection = value;
                    OnPropertyChanged("RunSelection");
                }
            }
        }

        protected virtual void OnWellSelectionChanged()
        {
            // An override that does not call base leaves HasUserSelection without a notification.
            OnPropertyChanged("HasUserSelection");
        }

        protected virtual void OnWellItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void UserSelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // While the selection's IsPaused is set, no events arrive; clearing it sends a single
            // Reset, which lands here once.
            OnWellSelectionChanged();
        }
    }
}
