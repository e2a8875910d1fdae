/*
 * Wraps one ExtractionPosition for the sample entry screen. Most properties read and write
 * straight through to the position's fields and raise change notification, so edits land in the
 * object the item was built with. Selection is mirrored into IsInUse, while the editing,
 * detection, lock and error flags live only on the item. Concentration lives in a QuantitaionData
 * that is created on first write, and IsEmpty and IsAutoSample inspect the identification fields.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Text.RegularExpressions;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.UI.ViewModels;

    /// <summary>
    /// One cartridge position on the sample entry screen: the fields of its ExtractionPosition
    /// (sample, cartridge, elution tube, kit and lot, custom fields) plus its screen state
    /// (selected, editing, detected by the camera, errors, quantitation).
    /// </summary>
    public class CartridgeItem : ViewModelBase
    {
        /// <summary>
        /// Starts from the position's IsInUse, and the setter writes it back, so the two stay equal
        /// as long as IsInUse is changed only through IsSelected.
        /// </summary>
        bool _isSelected;
        bool _isEditing;
        bool _isUpdated;
        QuantitaionData _quantitaionData;

        /// <summary>
        /// Builds a new position carrying only the given number.
        /// </summary>
        public CartridgeItem(int position)
            : this(new ExtractionPosition { PositionNumber = position })
        {
        }

        public CartridgeItem(ExtractionPosition position)
        {
            // Holds the given object itself, so writes through this item change the caller's
            // position.
            ExtractionPosition = position;
            _isSelected = position.IsInUse;
        }

        public ExtractionPosition ExtractionPosition { get; private set; }

        public int Position
        {
            get { return ExtractionPosition.PositionNumber; }
            set { ExtractionPosition.PositionNumber = value; OnPropertyChanged(); }
        }

        /// <summary>A selected position is in use for the run.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; ExtractionPosition.IsInUse = value; OnPropertyChanged(); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { _isEditing = value; OnPropertyChanged(); }
        }

        public bool IsUpdated
        {
            get { return _isUpdated; }
            set { _isUpdated = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// These flags are plain auto-properties and raise no PropertyChanged, so a bound view does
        /// not see later changes to them.
        /// </summary>
        public bool IsDetected { get; set; }

        public bool IsLockedForEditing { get; set; }

        public bool HasErrors { get; set; }

        public string ErrorMessage { get; set; }

        public string Sample
        {
            get { return ExtractionPosition.SampleID; }
            set { ExtractionPosition.SampleID = value; OnPropertyChanged(); }
        }

        public string Cartridge
        {
            get { return ExtractionPosition.CartridgeID; }
            set { ExtractionPosition.CartridgeID = value; OnPropertyChanged(); }
        }

        public string Elution
        {
            get { return ExtractionPosition.ElutionTubeID; }
            set { ExtractionPosition.ElutionTubeID = value; OnPropertyChanged(); }
        }

        public string Lot
        {
            get { return ExtractionPosition.LotNumber; }
            set { ExtractionPosition.LotNumber = value; OnPropertyChanged(); }
        }

        /// <summary>The kit's catalog number, from the scanned kit box.</summary>
        public string Kit
        {
            // Null when no kit box has been scanned. It has no setter, so the kit is changed only
            // through ExtractionPosition.KitBox.
            get { return ExtractionPosition.KitBox != null ? ExtractionPosition.KitBox.CatalogNumber : null; }
        }

        public string FirstCustomScannedField
        {
            get { return ExtractionPosition.FirstCustomScannedField; }
            set { ExtractionPosition.FirstCustomScannedField = value; OnPropertyChanged(); }
        }

        public string SecondCustomScannedField
        {
            get { return ExtractionPosition.SecondCustomScannedField; }
            set { ExtractionPosition.SecondCustomScannedField = value; OnPropertyChanged(); }
        }

        public QuantitaionData QuantitaionData
        {
            get { return _quantitaionData; }
            // Replacing the data also notifies Concentration and HasConcentration, which are
            // derived from it.
            set { _quantitaionData = value; OnPropertyChanged(); OnPropertyChanged("Concentration"); OnPropertyChanged("HasConcentration"); }
        }

        public double? Concentration
        {
            get { return QuantitaionData != null ? QuantitaionData.Concentration : null; }
            set
            {
                // Any write, including null, creates the QuantitaionData on first use, so
                // HasConcentration then follows the written value: writing 12.5 makes it true and
                // writing null makes it false.
                if (QuantitaionData == null)
                    QuantitaionData = new QuantitaionData();
                QuantitaionData.Concentration = value;
                OnPropertyChanged(); OnPropertyChanged("HasConcentration");
            }
        }

        public bool HasConcentration
        {
            get { return Concentration.HasValue; }
        }

        /// <summary>No identification field is filled in.</summary>
        public bool IsEmpty
        {
            get
            {
                // Whitespace counts as empty. The kit box, concentration and position number are
                // not checked, so an item with only a scanned kit box still reads as empty.
                return string.IsNullOrWhiteSpace(Sample) && string.IsNullOrWhiteSpace(Cartridge) && string.IsNullOrWhiteSpace(Elution)
                    && string.IsNullOrWhiteSpace(Lot) && string.IsNullOrWhiteSpace(FirstCustomScannedField) && string.IsNullOrWhiteSpace(SecondCustomScannedField);
            }
        }

        /// <summary>
        /// The sample ID is one the screen generated (SampleEntrySampleIdFormat with a number).
        /// </summary>
        public bool IsAutoSample()
        {
            if (string.IsNullOrEmpty(Sample))
                return false;
            // The format is escaped as a literal, only its escaped {0} placeholder becomes \d+,
            // and the pattern is anchored at both ends. For example, if the format were "S{0}",
            // "S12" matches while "S12a" and "S" do not.
            string pattern = "^" + Regex.Escape(Resources.SampleEntrySampleIdFormat).Replace(@"\{0}", @"\d+") + "$";
            return Regex.IsMatch(Sample, pattern);
        }
    }
}
