using System;
using System.Linq;
using Valvabex.Generics.Business.DataAcquisition;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// ReadResult wrapper for 'Pool' type strucutre.
    /// </summary>
    public class ReadResult
    {
        /// <summary>
        /// Default ReadResult constructor.
        /// </summary>
        public ReadResult()
        {
            // Reading is never null after this constructor, and TryParse relies on that when it
            // sets Reading's fields.
            this.Reading = new DataReading();
        }

        /// <summary>
        /// Constructs ReadResult structure using another ReadResult structure.
        /// </summary>
        /// <param name="Other">ReadResult structure used as source of data.</param>
        public ReadResult(ReadResult Other)
        {
            // A null source leaves Channel and ID at zero and Reading null.
            if (Other == null)
                return;
            this.Channel = Other.Channel;
            this.ID = Other.ID;
            this.Reading = (DataReading)Other.Reading.Clone();
        }

        /// <summary>
        /// Data channel.
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Data ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Data reading.
        /// </summary>
        public DataReading Reading { get; set; }
    }

    /// <summary>
    /// Data acquisiotion result parsing class.
    /// </summary>
    public class ResultBufferDataAcquisitionResultParser : ResultBufferParser
    {
        private ReadResult m_Parsed;

        /// <summary>
        /// Type contructor
        /// </summary>
        public ResultBufferDataAcquisitionResultParser()
            : base(ResultBufferParserType.DataAcquisitionResult)
        { }

        /// <summary>
        /// Parsed object containing channel, ID, reading and flag, when parsing succeeded. Returns null otherwise.
        /// </summary>
        public ReadResult Parsed
        {
            get
            {
                // Returns a copy because the one registered parser instance is reused for every
                // reply and would overwrite its own result.
                if (this.m_Parsed != null)
                    return new ReadResult(this.m_Parsed);
                else
                    return null;
            }
        }

        public override string RegularExpressionPattern
        {
            // The reading group accepts any text and is checked by double.TryParse below.
            get { return @"^aC(\d+)A(\d+)/(\d+)/(.+)$"; }
        }

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'aC&lt;chnl>A&lt;id>/&lt;flag>/&lt;reading>' attempts to parse
        /// data and create ReadResult object.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard data read command.</param>
        /// <returns>True if data successfully parsed.</returns>
        public override bool TryParse(string ToParse)
        {
            GroupCollection gc;

            // Reset first so that a reply that fails the pattern leaves Parsed null instead of
            // holding the previous result.
            m_Parsed = null;

            if (!base.TryParse(ToParse))
                return false;

            gc = this.MatchAttempt.Groups;
            // The count includes group 0, so four captures plus the whole match give 5.
            if (gc.Count != 5)
                return false;
            m_Parsed = new ReadResult();
            this.m_Parsed.Channel = int.Parse(gc[1].Value);
            this.m_Parsed.ID = int.Parse(gc[2].Value);
            // Any integer is cast to ResultQualifier, including one with no named member.
            this.m_Parsed.Reading.ResultQualifier = (ResultQualifier)int.Parse(gc[3].Value);

            double dTemp;
            // A fixed en-US culture makes '.' the decimal separator on any machine locale. For
            // example, "1.5E-3" gives 0.0015.
            if (!double.TryParse(gc[4].Value, NumberStyles.Float, CultureInfo.GetCultureInfo("en-US"), out dTemp))
                return false;

            this.m_Parsed.Reading.ResultValue = dTemp;

            return true;
        }
    }
}
