/*
 * Models an instrument run that moves from Ready to Processing through Start, then to Completed or
 * Aborted through Complete, Abort or End. The public AddSampleRecord and AddVariable methods
 * accept entries only while the run is Ready. The internal Inner* variants add without validation
 * or a state check. Extraction runs need a kit catalog number on every sample record, and Start
 * requires all of them to be equal. Each SampleRecord starts with exactly one Input and one Output
 * position, and VariantVariable is a read-only name, value and type triple.
 */
namespace Valvabex.Portal.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class Run
    {
        private readonly List<SampleRecord> m_sampleRecords = new List<SampleRecord>();
        private readonly List<VariantVariable> m_varientVariables = new List<VariantVariable>();
        /// <summary>
        /// Tip counts keyed by tip type. Setting the same type again replaces its count.
        /// </summary>
        private readonly Dictionary<string, int> m_tipTypeCounts = new Dictionary<string, int>();

        /// <summary>
        /// A new run gets a fresh ID and the Ready state. StartTime and EndTime stay at
        /// DateTime.MinValue until Start and Complete/Abort set them.
        /// </summary>
        public Run(RunType runType)
        {
            this.ID = System.Guid.NewGuid();
            this.RunState = RunState.Ready;
            this.RunType = runType;
        }

        /// <summary>
        /// Leaves ID at Guid.Empty and RunState at its enum default, for setting through the
        /// internal setters.
        /// </summary>
        internal Run()
        {
        }

        public Guid ID { get; internal set; }

        public string UserName { get; set; }

        public string InstrumentSerialNumber { get; set; }

        public RunType RunType { get; internal set; }

        public RunState RunState { get; internal set; }

        public DateTime StartTime { get; internal set; }

        public DateTime EndTime { get; internal set; }

        public string ProcessingMethodName { get; set; }

        public string VariantName { get; set; }

        public void SetTipCount(string type, int count)
        {
            Validations.NotNullNorWhiteSpace(type, "Missing tip type");
            // The count is not range-checked, so zero or negative values are stored.
            m_tipTypeCounts[type] = count;
        }

        public IEnumerable<string> TipTypes
        {
            get { return m_tipTypeCounts.Keys; }
        }

        public int GetTipCount(string type)
        {
            Validations.NotNullNorWhiteSpace(type, "Missing tip type");
            // Throws KeyNotFoundException for a type that was never set.
            return m_tipTypeCounts[type];
        }

        public IEnumerable<SampleRecord> SampleRecords
        {
            get { return m_sampleRecords; }
        }

        public void AddVariable(VariantVariable variable)
        {
            Validations.NotNull(variable, "Variant variable cannot be null");
            Validations.IsTrue(this.RunState == RunState.Ready, "Run is not in ready state");
            InnerAddVariable(variable);
        }

        /// <summary>
        /// No null or state check, so variables can be added in any state.
        /// </summary>
        internal void InnerAddVariable(VariantVariable variable)
        {
            m_varientVariables.Add(variable);
        }

        public IEnumerable<VariantVariable> VarientVariables
        {
            get { return m_varientVariables; }
        }

        /// <summary>
        /// The record checks run before the state check, so a bad record reports its own error even
        /// when the run is not Ready.
        /// </summary>
        public void AddSampleRecord(SampleRecord sampleRecord)
        {
            Validations.NotNull(sampleRecord, "Sample record cannot be null");
            Validations.NotNullNorWhiteSpace(sampleRecord.SampleID, "Sample ID null or empty");

            if (this.RunType == RunType.Extraction)
            {
                Validations.NotNullNorWhiteSpace(sampleRecord.KitCatalogNumber, "Catalog number required");
            }

            // Rejects the MinValue and MaxValue extremes. A null expiration date is allowed.
            if (sampleRecord.KitExpirationDate.HasValue)
            {
                Validations.IsTrue((sampleRecord.KitExpirationDate != DateTime.MinValue), "Invalid kit experition date");
                Validations.IsTrue((sampleRecord.KitExpirationDate != DateTime.MaxValue), "Invalid kit expiration date");
            }

            Validations.IsTrue(this.RunState == RunState.Ready, "Run is not in ready state");
            InnerAddSampleRecord(sampleRecord);
        }

        internal void InnerAddSampleRecord(SampleRecord sampleRecord)
        {
            // Sets the back-reference before adding, so each record added through either method
            // points to this run.
            sampleRecord.Run = this;
            m_sampleRecords.Add(sampleRecord);
        }

        public void Start(DateTime startTime)
        {
            Validations.NotNullNorWhiteSpace(ProcessingMethodName, "No processing method name specified");
            Validations.IsTrue(this.RunState == RunState.Ready, "Run not in ready state");
            if (this.RunType == RunType.Extraction)
            {
                Validations.NotNullNorEmptyCollection(SampleRecords, "No sample records");
                // Exactly one distinct catalog number is required. {"K1","K1"} passes and
                // {"K1","K2"} fails.
                Validations.IsTrue(SampleRecords.Select(s => s.KitCatalogNumber).Distinct().Count() == 1, "Not all samples have the same catalog number");
            }

            // Stores the start time truncated to whole seconds, and Complete and Abort compare
            // against this truncated value.
            StartTime = startTime.TruncateMs();
            this.RunState = RunState.Processing;
        }

        /// <summary>
        /// Delegates to Complete or Abort, so both share the Processing-state and time checks.
        /// </summary>
        public void End(bool isCompleted, DateTime endTime)
        {
            if (isCompleted)
            {
                Complete(endTime);
            }
            else
            {
                Abort(endTime);
            }
        }

        public string KitCatalogNumber
        {
            get
            {
                // First() throws InvalidOperationException when the run has no sample records.
                string catalogNumber = SampleRecords.First().KitCatalogNumber;
                Validations.IsTrue(SampleRecords.All(s => s.KitCatalogNumber == catalogNumber), "Not all catalog numbers are across samples");
                return catalogNumber;
            }
        }

        public void Complete(DateTime endTime)
        {
            Validations.IsTrue(this.RunState == RunState.Processing, "Run has not been started");
            // The comparison uses the untruncated end time against the truncated start. For
            // example, a start of 10:00:00.700 is stored as 10:00:00, and an end of 10:00:00.300
            // then passes and is stored as 10:00:00.
            Validations.IsTrue(endTime > StartTime, "End time must be greater than start time");
            EndTime = endTime.TruncateMs();
            this.RunState = RunState.Completed;
        }

        public void Abort(DateTime abortTime)
        {
            Validations.IsTrue(this.RunState == RunState.Processing, "Run has not been started");
            // Same rules as Complete, but the run ends in the Aborted state.
            Validations.IsTrue(abortTime > StartTime, "Abort time must be greater than start time");
            EndTime = abortTime.TruncateMs();
            this.RunState = RunState.Aborted;
        }

        /// <summary>
        /// Multi-line dump that starts with an empty line. It lists the run fields, then each
        /// record with its positions, then the variant variables, using tabs for nesting.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("");
            result.AppendLine("ID: " + ID);
            result.AppendLine("InstrumentSerialNumber: " + InstrumentSerialNumber);
            result.AppendLine("RunType: " + RunType);
            result.AppendLine("RunState: " + RunState);
            result.AppendLine("StartTime: " + StartTime);
            result.AppendLine("EndTime: " + EndTime);
            result.AppendLine("ProcessingMethodName: " + ProcessingMethodName);
            result.AppendLine("VariantName: " + VariantName);

            result.AppendLine("SampleRecords:");
            foreach (var record in SampleRecords)
            {
                result.AppendLine("\tSampleRecord:");
                result.AppendLine("\t\tID: " + record.ID);
                result.AppendLine("\t\tSampleID: " + record.SampleID);
                result.AppendLine("\t\tKitCatalogNumber: " + record.KitCatalogNumber);
                result.AppendLine("\t\tKitLotNumber: " + record.KitLotNumber);
                result.AppendLine("\t\tKitExpirationDate: " + record.KitExpirationDate);

                // The lambda appends into the same builder for each position of the current
                // record.
                Action<SampleRecordPosition> sampleRecordPosition = p =>
                    {
                        result.AppendLine(string.Format("\t\tLabwareType: {0}", p.Type));
                        result.AppendLine(string.Format("\t\tLabwareType: {0}", p.LabwareType));
                        result.AppendLine(string.Format("\t\tLabwareBarcode: {0}", p.LabwareBarcode));
                        result.AppendLine(string.Format("\t\tDeckIndex: {0}", p.DeckIndex));
                        result.AppendLine(string.Format("\t\tSampleBarcode: {0}", p.SampleBarcode));
                        result.AppendLine(string.Format("\t\tSampleIndex: {0}", p.SampleIndex));
                    };

                foreach (SampleRecordPosition position in record.Positions)
                {
                    sampleRecordPosition(position);
                }

                result.AppendLine("\t\tIsTracked: " + record.IsTracked);
            }

            result.AppendLine("VariantVariables:");
            foreach (var variable in VarientVariables)
            {
                result.AppendLine("\tVariantVariable:");
                result.AppendLine("\t\tName: " + variable.Name);
                result.AppendLine("\t\tType: " + variable.Type);
                result.AppendLine("\t\tValue: " + variable.Value);
            }

            return result.ToString();
        }
    }

    public class VariantVariable
    {
        /// <summary>
        /// Leaves Name, Value and Type at their defaults. Because it is private, it is reachable
        /// only inside the class or through reflection.
        /// </summary>
        private VariantVariable()
        {
            
        }

        public VariantVariable(string name, string value, VariantVariableType type)
        {
            Validations.NotNullNorWhiteSpace(name, "Variant variable name cannot be null or empty");
            // Value may be empty but not null, whereas Name must be non-blank.
            Validations.NotNull(value, "Variant variable value cannot be null");

            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

        public VariantVariableType Type { get; private set; }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    public class SampleRecord
    {
        /// <summary>
        /// Rejects Guid.Empty, marks the record as tracked, and creates one Input and one Output
        /// position.
        /// </summary>
        public SampleRecord(Guid id)
        {
            Validations.NotEmptyGuid(id, "Sample record ID cannot be empty");
            
            ID = id;
            IsTracked = true;
            Positions = new List<SampleRecordPosition>()
                        {
                            new SampleRecordPosition { Type = SampleRecordPositionType.Input },
                            new SampleRecordPosition { Type = SampleRecordPositionType.Output }
                        };
        }

        public SampleRecord()
            : this(Guid.NewGuid())
        {
        }

        public Run Run { get; internal set; }

        public Guid ID { get; private set; }

        public string SampleID { get; set; }

        public bool IsTracked { get; set; }

        /// <summary>
        /// The property is getter-only, but the list is mutable. Removing or duplicating a position
        /// of either type makes InputPosition or OutputPosition throw.
        /// </summary>
        public List<SampleRecordPosition> Positions { get; }

        public string KitCatalogNumber { get; set; }

        public string KitLotNumber { get; set; }

        public DateTime? KitExpirationDate { get; set; }

        public SampleRecordPosition OutputPosition
        {
            get
            {
                // Single throws InvalidOperationException when zero or more than one Output
                // position exists.
                return Positions.Single(p => p.Type == SampleRecordPositionType.Output);
            }
        }

        public SampleRecordPosition InputPosition
        {
            get
            {
                // Same rule for the Input position.
                return Positions.Single(p => p.Type == SampleRecordPositionType.Input);
            }
        }
    }
}
