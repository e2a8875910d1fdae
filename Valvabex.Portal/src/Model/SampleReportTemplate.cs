using System.Collections.Generic;
using Valvabex.Generics;


namespace Valvabex.Portal.Model
{
    /// <summary>
    /// Model object for a sample report.
    /// </summary>
    public class SampleReportTemplate
    {
        #region Fields
        string m_name;
        ExportType m_exportType;
        string m_exportFolder;
        readonly List<SampleReportSetting> m_settings = new List<SampleReportSetting>();
        #endregion
        #region Public Methods
        /// <summary>
        /// Initializes a new instance of a sample report.
        /// </summary>
        public SampleReportTemplate()
        {
            // A new template gets a fresh ID, so saving it never replaces an existing row.
            ID = System.Guid.NewGuid();
            ModifiedDate = System.DateTime.Now.Date;
        }

        /// <summary>
        /// Used when loading from storage; assigning through the property setters resets
        /// ModifiedDate to today, so the stored date is restored last.
        /// </summary>
        internal SampleReportTemplate(System.Guid id, string name, System.DateTime dateModified, ExportType exportType, string exportFolder)
        {
            ID = id;
            Name = name;
            ExportType = exportType;
            ExportFolder = exportFolder;
            ModifiedDate = dateModified.Date;
        }

        /// <summary>
        /// Gets the immutable, internal ID.
        /// </summary>
        /// <value>The identifier.</value>
        public System.Guid ID { get; internal set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { 
            get { return m_name; } 
            // Every change stamps today's date, with no time part, even when the value is
            // unchanged.
            set { m_name = value; ModifiedDate = System.DateTime.Now.Date; }
        }

        public System.DateTime ModifiedDate { get; internal set; }

        /// <summary>
        /// Gets or sets the type of the export.
        /// </summary>
        /// <value>The type of the export.</value>
        public ExportType ExportType
        {
            get { return m_exportType; }
            set { m_exportType = value; ModifiedDate = System.DateTime.Now.Date; }
        }

        /// <summary>
        /// Gets or sets the export folder.
        /// </summary>
        /// <value>The export folder.</value>
        public string ExportFolder
        {
            get { return m_exportFolder; }
            set { m_exportFolder = value; ModifiedDate = System.DateTime.Now.Date; }
        }

        public void Add(RunType runType, VariantVariableType variantVariableType)
        {
            Add(new SampleReportSetting(runType, variantVariableType));
        }

        public void Add(SampleReportSetting settings)
        {
            // Add rejects a null setting before ModifiedDate changes, so a failed add leaves the
            // date as it was.
            InternalAdd(settings);
            ModifiedDate = System.DateTime.Now.Date;
        }

        /// <summary>
        /// Adds without touching ModifiedDate; null settings are rejected; duplicates are kept.
        /// </summary>
        internal void InternalAdd(SampleReportSetting setting)
        {

            Validations.NotNull(setting, "Sample report setting cannot be null");
            m_settings.Add(setting);
        }

        public void Remove(SampleReportSetting setting)
        {
            Validations.NotNull(setting, "Sample report setting cannot be null");
            // Removes only the first matching entry; ModifiedDate changes even if nothing matched.
            m_settings.Remove(setting);
            ModifiedDate = System.DateTime.Now.Date;
        }

        /// <summary>
        /// Exposes the live list, so a caller casting it back to List can change it without
        /// updating ModifiedDate.
        /// </summary>
        public IEnumerable<SampleReportSetting> Settings { get { return m_settings; } }
        #endregion

    }
}
