/*
 * Defines assays, meaning a named analyte with units and a set of target names, along with the
 * concentration data sets and values built from them. An assay checks its inputs, creates data
 * sets that it keeps in DataSets until AssayRepository.Save stores them, and creates
 * ConcentrationData only for targets it defines. A ConcentrationDataSet writes its own ID onto
 * each sample it creates or adds. CreateFromImport groups imported rows into one
 * SampleConcentration per distinct sample ID and appends one value per row.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Portal.Model
{
    public class Assay
    {
        /// <summary>
        /// Target names for this assay. The public constructor requires them to be unique and
        /// non-blank, but AddTarget appends without either check.
        /// </summary>
        private readonly List<string> m_targets;

        /// <summary>
        /// Leaves ID at Guid.Empty and Name, Analyte and Units null, with an empty target list that
        /// AddTarget can fill.
        /// </summary>
        internal Assay()
        {
            m_targets = new List<string>();
        }

        public Assay(string name, string analyte, string units, string[] targets)
        {
            // Validate
            Validations.NotNullNorWhiteSpace(name, "Assay name required");
            Validations.NotNullNorWhiteSpace(analyte, "Assay analyte required");
            Validations.NotNullNorWhiteSpace(units, "Assay units required");
            Validations.NotNullNorEmptyCollection(targets, "Assay targets required");
            // Distinct uses ordinal, case-sensitive string equality. {"A","B","A"} gives 2
            // distinct against a length of 3 and fails, while {"A","a"} passes.
            Validations.IsTrue(targets.Length == targets.Distinct().Count(), "Assay targets must be unique");
            foreach (var target in targets)
            {
                Validations.NotNullNorWhiteSpace(target, "Assay target required");
            }

            // Create record
            ID = System.Guid.NewGuid();
            Name = name;
            Analyte = analyte;
            Units = units;
            // Copies the array, so later changes to the caller's array do not reach the assay.
            m_targets = new List<string>(targets);
        }

        public bool DefinesTarget(string target)
        {
            // Case-sensitive match against the stored names.
            return m_targets.Contains(target);
        }

        /// <summary>
        /// Throws on the first target the assay lacks. An empty sequence passes.
        /// </summary>
        public void VeriyfTargets(IEnumerable<string> targets)
        {
            foreach (var target in targets)
            {
                if (!DefinesTarget(target))
                {
                    throw new System.InvalidOperationException("Assay does not define target: " + target);
                }
            }
        }

        public System.Guid ID { get; }

        public string Name { get; set; }

        public string Analyte { get; set; }
        public string Units { get; set; }
        public IEnumerable<string> Targets
        {
            // Exposes the list itself, so enumerating it reflects later AddTarget calls.
            get { return m_targets; }
        }

        public ConcentrationDataSet CreateConcentrationDataSet()
        {
            // The new set gets a fresh Guid from its parameterless constructor and a local-time
            // CreatedDate.
            var dataSet = new ConcentrationDataSet()
            {
                CreatedDate = System.DateTime.Now,
                AssayID = this.ID
            };
            // Kept so AssayRepository.Save stores the set with the assay.
            DataSets.Add(dataSet);
            return dataSet;
        }

        /// <summary>
        /// Data sets created on this assay and not yet stored by AssayRepository.Save.
        /// </summary>
        internal List<ConcentrationDataSet> DataSets { get; } = new List<ConcentrationDataSet>();

        /// <summary>
        /// Only the target is checked against this assay. The concentration is not range-checked,
        /// so any double, including NaN or a negative value, is accepted.
        /// </summary>
        public ConcentrationData CreateConcentrationData(string target, double concentration)
        {
            Validations.NotNullNorWhiteSpace(target, "target");
            Validations.IsTrue(DefinesTarget(target), "Invalid target");
            return new ConcentrationData(target, concentration);
        }

        /// <summary>
        /// Appends as given, with no blank or duplicate check.
        /// </summary>
        internal void AddTarget(string target)
        {
            m_targets.Add(target);
        }
    }

    /// <summary>
    /// One target/value pair. The constructor is internal, so outside code obtains instances
    /// through Assay.CreateConcentrationData.
    /// </summary>
    public class ConcentrationData
    {
        internal ConcentrationData(string target, double concentration)
        {
            Validations.NotNullNorWhiteSpace(target, "Target cannot be null or empty");

            this.Target = target;
            this.Concentration = concentration;
        }

        /// <summary>
        /// Assignable inside the assembly after construction, which bypasses the non-blank check in
        /// the constructor.
        /// </summary>
        public string Target { get; internal set; }

        public double Concentration { get; }
    }

    public class ConcentrationDataSet
    {
        /// <summary>
        /// Builds a set with a known ID instead of a generated one.
        /// </summary>
        internal ConcentrationDataSet(System.Guid id)
        {
            this.ID = id;
        }
        internal ConcentrationDataSet()
            : this(System.Guid.NewGuid())
        {
        }

        public System.Guid ID { get; }

        public System.Guid AssayID { get; set; }

        public System.DateTime CreatedDate { get; set; }

        internal List<SampleConcentration> Samples { get; } = new List<SampleConcentration>();

        /// <summary>
        /// Overwrites the sample's ConcentrationDataSetID so it points to this set, whatever it
        /// held before.
        /// </summary>
        public void Add(SampleConcentration sample)
        {
            Validations.NotNull(sample, "Sample cannot be null");
            sample.ConcentrationDataSetID = this.ID;
            Samples.Add(sample);
        }

        /// <summary>
        /// Returns the sample without adding it to Samples, so a caller must still call Add. Values
        /// keep the order of list, and a null item makes AddConcentration throw.
        /// </summary>
        public SampleConcentration CreateSample(string sampleID, IEnumerable<ConcentrationData> list, string notes = "", bool isDeactivated = false)
        {
            SampleConcentration result = new SampleConcentration()
            {
                SampleID = sampleID,
                ConcentrationDataSetID = this.ID,
                Notes = notes,
                IsDeactivated = isDeactivated
            };

            foreach (var item in list)
            {
                result.AddConcentration(item);
            }

            return result;
        }

        /// <summary>
        /// Groups rows by SampleID. For example, rows (S1,A,1.0), (S2,A,2.0), (S1,B,3.0) give S1
        /// with values A and B, then S2 with A. Targets are only checked for being non-blank, not
        /// against the assay, and the results are not added to Samples.
        /// </summary>
        public IEnumerable<SampleConcentration> CreateFromImport(IEnumerable<Concentration.ImportData> rows)
        {
            List<SampleConcentration> result = new List<SampleConcentration>();
            foreach (var row in rows)
            {
                // SingleOrDefault cannot find two matches, because a new sample is only created
                // when none exists for the ID. Each lookup scans the list, so the cost grows with
                // the number of distinct samples.
                SampleConcentration sample = result.SingleOrDefault(s => s.SampleID == row.SampleID);
                if (sample == null)
                {
                    sample = CreateSample(row.SampleID, new ConcentrationData[0]);
                    result.Add(sample);
                }

                sample.AddConcentration(new ConcentrationData(row.Target, row.Concentration));
            }

            return result;
        }
    }
}
