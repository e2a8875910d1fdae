/*
 * Holds which of ten result columns the data logger shows and exports, each a bool property that
 * raises PropertyChanged only when its value really changes. A new instance fills itself from the
 * application's Settings.Default in its constructor, so the defaults set on the fields only stand
 * until that load. Clone makes an independent copy for editing, and Equalize copies another
 * instance's flags back in and writes all ten to Settings.Default before saving them.
 * LoadColumnSettings and SaveColumnSettings read and write the same ten settings in the same
 * order, one per property.
 */
using System;

using System.ComponentModel;

namespace Valvabex.Instruments.DataLogger
{
    /// <summary>
    /// Implements ICloneable so a settings screen can edit a copy, leaving the live instance
    /// unchanged until Equalize is called on it.
    /// </summary>
    public class DataLoggerColumnSettings : INotifyPropertyChanged, ICloneable
    {
        #region Variables
        /// <summary>
        /// These initial values are replaced in the constructor by the stored settings, so they
        /// only matter to code that runs before LoadColumnSettings.
        /// </summary>
        private bool _ShowSampleID = true;
        private bool _ShowProtocol = true;
        private bool _ShowConcentration = true;
        private bool _ShowUnit = true;
        private bool _ShowStatus = false;
        private bool _ShowTime = true;
        private bool _ShowRawData = false;
        private bool _ShowLowStandard = false;
        private bool _ShowHighStandard = false;
        private bool _ShowVolume = false;
        #endregion

        #region Constructors
        public DataLoggerColumnSettings()
        {
            // Runs the property setters while no handler can be attached yet, so loading raises no
            // PropertyChanged that anyone receives.
            LoadColumnSettings();
        }
        #endregion

        #region Properties
        public bool ShowSampleID
        {
            get
            {
                return _ShowSampleID;
            }

            set
            {
                // Returning early on an equal value keeps bindings from being told about changes
                // that did not happen; every Show property follows this same pattern.
                if (_ShowSampleID == value) return;
                _ShowSampleID = value;
                OnPropertyChanged("ShowSampleID");
            }
        }

        public bool ShowProtocol
        {
            get
            {
                return _ShowProtocol;
            }

            set
            {
                if (_ShowProtocol == value) return;
                _ShowProtocol = value;
                OnPropertyChanged("ShowProtocol");
            }
        }

        public bool ShowConcentration
        {
            get
            {
                return _ShowConcentration;
            }

            set
            {
                if (_ShowConcentration == value) return;
                _ShowConcentration = value;
                OnPropertyChanged("ShowConcentration");
            }
        }

        public bool ShowUnit
        {
            get
            {
                return _ShowUnit;
            }

            set
            {
                if (_ShowUnit == value) return;
                _ShowUnit = value;
                OnPropertyChanged("ShowUnit");
            }
        }

        public bool ShowStatus
        {
            get
            {
                return _ShowStatus;
            }

            set
            {
                if (_ShowStatus == value) return;
                _ShowStatus = value;
                OnPropertyChanged("ShowStatus");
            }
        }

        public bool ShowTime
        {
            get
            {
                return _ShowTime;
            }

            set
            {
                if (_ShowTime == value) return;
                _ShowTime = value;
                OnPropertyChanged("ShowTime");
            }
        }

        public bool ShowRawData
        {
            get
            {
                return _ShowRawData;
            }

            set
            {
                if (_ShowRawData == value) return;
                _ShowRawData = value;
                OnPropertyChanged("ShowRawData");
            }
        }

        public bool ShowLowStandard
        {
            get
            {
                return _ShowLowStandard;
            }

            set
            {
                if (_ShowLowStandard == value) return;
                _ShowLowStandard = value;
                OnPropertyChanged("ShowLowStandard");
            }
        }

        public bool ShowHighStandard
        {
            get
            {
                return _ShowHighStandard;
            }

            set
            {
                if (_ShowHighStandard == value) return;
                _ShowHighStandard = value;
                OnPropertyChanged("ShowHighStandard");
            }
        }

        public bool ShowVolume
        {
            get
            {
                return _ShowVolume;
            }

            set
            {
                if (_ShowVolume == value) return;
                _ShowVolume = value;
                OnPropertyChanged("ShowVolume");
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Copies nothing and checks for subscribers first, because raising an event with no
        /// handlers attached would throw a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Goes through the public setters, so listeners get a PropertyChanged event only for the
        /// flags whose value actually differs; for example, if only ShowVolume goes from false to
        /// true, one event fires. A null argument throws on the first read.
        /// </summary>
        public void Equalize(DataLoggerColumnSettings columnSettings)
        {
 
            ShowSampleID = columnSettings.ShowSampleID;
            ShowProtocol = columnSettings.ShowProtocol;
            ShowConcentration = columnSettings.ShowConcentration;
            ShowUnit = columnSettings.ShowUnit;
            ShowStatus = columnSettings.ShowStatus;
            ShowTime = columnSettings.ShowTime;
            ShowRawData = columnSettings.ShowRawData;
            ShowLowStandard = columnSettings.ShowLowStandard;
            ShowHighStandard = columnSettings.ShowHighStandard;
            ShowVolume = columnSettings.ShowVolume;
            // Persists the new values right away, so each Equalize call also saves the user
            // settings, even when no flag changed.
            SaveColumnSettings();
        }

        /// <summary>
        /// The constructor first loads the stored settings, then the object initializer overwrites
        /// all ten flags with this instance's values, so the copy matches this object and not the
        /// saved settings.
        /// </summary>
        public object Clone()
        {
            DataLoggerColumnSettings clone = new DataLoggerColumnSettings() 
                {
                ShowSampleID = this.ShowSampleID,
                ShowProtocol = this.ShowProtocol,
                ShowConcentration = this.ShowConcentration,
                ShowUnit = this.ShowUnit,
                ShowStatus = this.ShowStatus,
                ShowTime = this.ShowTime,
                ShowRawData = this.ShowRawData,
                ShowLowStandard = this.ShowLowStandard,
                ShowHighStandard = this.ShowHighStandard,
                ShowVolume = this.ShowVolume
                };
            return (clone);
        }

        /// <summary>
        /// Each line assigns through a property setter rather than a field, keeping the change
        /// check in one place.
        /// </summary>
        private void LoadColumnSettings()
        {
            ShowSampleID = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowSampleID;
            ShowProtocol = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowProtocol;
            ShowConcentration = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowConcentration;
            ShowUnit = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowUnit;
            ShowStatus = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowStatus;
            ShowTime = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowTime;
            ShowRawData = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowRawData;
            ShowLowStandard = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowLowStandard;
            ShowHighStandard = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowHighStandard;
            ShowVolume = Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowVolume;
        }

        /// <summary>
        /// Writes the same ten values to Settings.Default in the order LoadColumnSettings reads
        /// them.
        /// </summary>
        private void SaveColumnSettings()
        {
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowSampleID = this.ShowSampleID;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowProtocol = this.ShowProtocol;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowConcentration = this.ShowConcentration;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowUnit = this.ShowUnit;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowStatus = this.ShowStatus;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowTime = this.ShowTime;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowRawData = this.ShowRawData;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowLowStandard = this.ShowLowStandard;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowHighStandard = this.ShowHighStandard;
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.ShowVolume = this.ShowVolume;

            // Without this call the assignments above would only change the in-memory settings and
            // would be lost when the application ends.
            Valvabex.Instruments.DataLogger.Properties.Settings.Default.Save();
        }
        #endregion

        #region Methods (Interface)
        /// <summary>
        /// Raised by OnPropertyChanged with the exact property name, which WPF bindings on the Show
        /// properties depend on.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        

    }
}
