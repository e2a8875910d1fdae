/*
 * Motion setup command for one axis, written and read as mB{axis} followed by letter-value pairs.
 * Each named property is a view over one letter slot in a sorted table, and a null slot means the
 * letter is left out of the text. ToString writes the set slots in letter order, so mB1B200C-30
 * round-trips to the same string. TryParse accepts any uppercase letter, including ones with no
 * named property, and keeps them in the table as well.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    public class MotionSetupCommand : Command
    {
        #region Default Constructor

        /// <summary>
        /// Assigning null to every property seeds the table with all eleven letter keys; the
        /// getters need them, because reading a key that was never added makes SortedDictionary
        /// throw KeyNotFoundException.
        /// </summary>
        public MotionSetupCommand()
        {
            SyncDivider = null;
            Speed = null;
            TargetPosition = null;
            Acceleration = null;
            ReferenceErrorMargin = null;
            CurrentPosition = null;
            ReferencePosition = null;
            Control = null;
            Backlash = null;
            MinimumSpeed = null;
            UnderrunThreshold = null;
        }

        #endregion //Default Constructor

        #region Properties
        public int Axis
        {
            get;
            set;
        }

        /// <summary>
        /// Each property owns a fixed letter. Letters such as D and E have no property but can
        /// still be filled by TryParse and are written back by ToString.
        /// </summary>
        public int? SyncDivider
        {
            get { return m_paramTable["A"]; }
            set { m_paramTable["A"] = value; }
        }

        public int? Speed
        {
            get { return m_paramTable["B"]; }
            set { m_paramTable["B"] = value; }
        }

        public int? TargetPosition
        {
            get { return m_paramTable["C"]; }
            set { m_paramTable["C"] = value; }
        }

        public int? Acceleration
        {
            get { return m_paramTable["F"]; }
            set { m_paramTable["F"] = value; }
        }

        public int? ReferenceErrorMargin
        {
            get { return m_paramTable["G"]; }
            set { m_paramTable["G"] = value; }
        }

        public int? CurrentPosition
        {
            get { return m_paramTable["H"]; }
            set { m_paramTable["H"] = value; }
        }

        public int? ReferencePosition
        {
            get { return m_paramTable["I"]; }
            set { m_paramTable["I"] = value; }
        }

        public int? Control
        {
            get { return m_paramTable["J"]; }
            set { m_paramTable["J"] = value; }
        }

        public int? Backlash
        {
            get { return m_paramTable["K"]; }
            set { m_paramTable["K"] = value; }
        }

        public int? MinimumSpeed
        {
            get { return m_paramTable["M"]; }
            set { m_paramTable["M"] = value; }
        }

        public int? UnderrunThreshold
        {
            get { return m_paramTable["N"]; }
            set { m_paramTable["N"] = value; }
        }
        #endregion //Properties

        #region Methods

        public override string ToString()
        {
            StringBuilder resultBuffer = new StringBuilder();
            resultBuffer.AppendFormat("mB{0}", this.Axis);

            // Keys are sorted by the default string comparer, so pairs come out as A, B, C, F and
            // so on, whatever order they were set or parsed in.
            foreach (var kvp in m_paramTable)
            {
                // Null slots are skipped, so a fresh instance with Axis 3 gives just mB3.
                if (kvp.Value.HasValue)
                {
                    resultBuffer.AppendFormat("{0}{1}", kvp.Key, kvp.Value);
                }
            }

            return resultBuffer.ToString();
        }

        public override string RegularExpressionPattern
        {
            // Same pattern as MotionSegmentCommand; which of the two handles mB text is decided by
            // CommandFactory's registry.
            get { return @"^mB(\d+)([A-Z]-?\d+)*$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            this.Axis = Int32.Parse(matchAttempt.Groups[1].Value);

            // The table is not reset, so slots from an earlier parse or setter stay unless the new
            // text sets that letter, and a letter repeated in the text keeps its last value.
            foreach (Capture capture in matchAttempt.Groups[2].Captures)
            {
                string parArg = capture.Value.Substring(0, 1);
                // The pattern has already excluded malformed text, but values beyond the int range
                // make Int32.Parse throw OverflowException.
                int parValue = Int32.Parse(capture.Value.Substring(1));

                m_paramTable[parArg] = parValue;
            }

            return true;
        }

        public override void Validate()
        {
            throw new NotImplementedException();
        }
        #endregion //Methods

        #region Datamembers

        /// <summary>
        /// Letter-keyed slots behind the properties; a null value marks a letter that is not sent.
        /// </summary>
        readonly SortedDictionary<string, int?> m_paramTable = new SortedDictionary<string, int?>();

        #endregion
    }
}
