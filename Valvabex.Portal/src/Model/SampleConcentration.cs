/*
 * Holds one sample's concentration values within a data set, with a fresh ID on construction.
 * Values accumulate through AddConcentration and are read back by target through GetValue.
 */
namespace Valvabex.Portal.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class SampleConcentration
    {
        private readonly List<ConcentrationData> m_values;

        public SampleConcentration()
        {
            ID = System.Guid.NewGuid();
            m_values = new List<ConcentrationData>();
        }

        /// <summary>
        /// Settable, so the generated ID can be replaced.
        /// </summary>
        public System.Guid ID { get; set; }

        public System.Guid ConcentrationDataSetID { get; set; }

        public string SampleID { get; set; }

        public bool IsDeactivated { get; set; }

        public string Notes { get; set; }

        public IEnumerable<ConcentrationData> Values
        {
            get { return m_values; }
        }

        /// <summary>
        /// A second value for the same target is not rejected, but it makes GetValue throw for that
        /// target.
        /// </summary>
        public void AddConcentration(ConcentrationData data)
        {
            Validations.NotNull(data, "Concentration data cannot be null");
            m_values.Add(data);
        }

        public double GetValue(string target)
        {
            // Single throws InvalidOperationException when the target has no value or more than
            // one.
            return m_values.Single(c => c.Target == target).Concentration;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // Space-separated output. For example, sample S1, not deactivated, with note "n" and
            // value A=1.5 gives "S1 False n A 1.5".
            result.Append(string.Format("{0} {1} {2}", SampleID, IsDeactivated, Notes));
            foreach (var value in Values)
            {
                result.Append(string.Format(" {0} {1}", value.Target, value.Concentration));
            }
            return result.ToString();
        }
    }
}
