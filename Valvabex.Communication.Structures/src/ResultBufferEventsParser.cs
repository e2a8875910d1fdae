/*
 * Abstract base for event reply parsers whose subclass pattern yields three numeric groups, read
 * in order as axis, threshold and value. Subclasses supply the pattern and the parser type; the
 * three properties are virtual so a subclass can change how they are exposed.
 */
namespace Valvabex.Communication.Structures
{
    public abstract class ResultBufferEventsParser : ResultBufferParser
    {
        protected ResultBufferEventsParser(ResultBufferParserType Type)
            : base(Type)
        {
        }

        /// <summary>
        /// Zero based index number representing the motion instance from which the event originated
        /// </summary>
        public virtual int AxisID
        {
            get;
            protected set;
        }

        public virtual int Threshold
        {
            get;
            protected set;
        }

        public virtual int Value
        {
            get;
            protected set;
        }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }


            // The subclass pattern must make groups 1 to 3 hold integers; a group that did not
            // take part is empty, and Convert.ToInt32 then throws FormatException.
            var AxisStr = MatchAttempt.Groups[1].Value;
            var thresholdStr = MatchAttempt.Groups[2].Value;
            var valueStr = MatchAttempt.Groups[3].Value;

            AxisID = System.Convert.ToInt32(AxisStr);
            this.Threshold = System.Convert.ToInt32(thresholdStr);
            this.Value = System.Convert.ToInt32(valueStr);

            return true;
        }

    }
}
