/*
 * Presents a DataEntry as a grid row, reading each column from the entry at access time so the row
 * always shows the entry's current values.
 */
namespace Valvabex.Instruments.DataLogger {
    using System;

    using Valvabex.Instruments.DataLogger.Properties;
    using USBPortLib;

    public class GridViewItem {

        /// <summary>
        /// Sets on SampleID and Protocol write straight into this entry, so editing the row changes
        /// the wrapped DataEntry.
        /// </summary>
        private DataEntry _entry;

        public GridViewItem(DataEntry entry) {
            _entry = entry;
        }

        public String SampleID {
            get { return _entry.SampleID; }
            set {  _entry.SampleID = value;}
        }
        public String Protocol {
            get { return _entry.Protocol; }
            set { _entry.Protocol = value; }
        }

        /// <summary>
        /// The other properties have only getters, so the row can change only SampleID and
        /// Protocol; Concentration may be null.
        /// </summary>
        public double? Concentration {
            get { return _entry.Concentration; }
        }

        public String Unit {
            get { return _entry.Unit; }
        }

        public String Status {
            get { return _entry.Status; }
        }

        public DateTime Time {
            get { return _entry.Time; }
        }

        public String RawData {
            get { return _entry.RawData; }
        }

        public String LowStandard {
            get { return _entry.LowStandard; }
        }

        public String HighStandard {
            get { return _entry.HighStandard; }
        }

        public String Volume {
            get { return _entry.Volume; }
        }
    }
}
