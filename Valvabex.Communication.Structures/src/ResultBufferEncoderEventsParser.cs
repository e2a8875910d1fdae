namespace Valvabex.Communication.Structures
{
    public class ResultBufferEncoderEventsParser : ResultBufferParser       
    {
        public ResultBufferEncoderEventsParser()
            :  base(ResultBufferParserType.EncoderStallDriftInfo)
        {
        }

        public override string RegularExpressionPattern
        {
            // The third group is B or C followed by a single character from the class, so only the
            // first letter is used afterwards.
            get { return @"^mH(\d+)A(\d+)([BC][\d+])/(\d+)$"; }
        }

        /// <summary>
        /// Get the Axis for which the event has occurred
        /// </summary>
        public int Axis { get; set; }
     
        /// <summary>
        ///  Label via host app which is used to add to alert of encoder stalls and drift pts in fw
        /// </summary>
        public int Label { get; set; }

        /// <summary>
        /// Boolean value for encoder stall event 
        /// </summary>
        public bool IsStall { get; set; }

        
        /// <summary>
        /// Boolean value for encoder drift event
        /// </summary>
        public bool IsDrift{ get; set; }


        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            var axisIdStr = MatchAttempt.Groups[1].Value;
            var labelStr = MatchAttempt.Groups[2].Value;
            var stalldriftStr = MatchAttempt.Groups[3].Value;

            Axis = System.Convert.ToInt32(axisIdStr);
            Label = System.Convert.ToInt32(labelStr);

            // B means a stall and C a drift. Flags are cleared for each line, so a reused parser
            // reports only the current line's event.
            IsStall = false;
            IsDrift = false;
            if (stalldriftStr.Substring(0, 1) == "B")
            {
                IsStall = true;
            }
            else if (stalldriftStr.Substring(0, 1) == "C")
            {
                IsDrift = true;
            }
            return true;
        }

    }
}
