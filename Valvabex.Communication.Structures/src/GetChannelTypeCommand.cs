/*
 * Command that queries the type of one acquisition channel, written and read as aA{channel}, e.g.
 * aA3.
 */
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    using System;

    using Valvabex.Generics;
    using Valvabex.Generics.Business;

    public class GetChannelTypeCommand : Command
    {
        #region Default Constructor
        #endregion //Default Constructor


        #region Properties
        /// <summary>
        /// Zero based index number representing the Acq instance channel.
        /// </summary>
        public int Channel { get; set; }

        #endregion //Properties

        #region Methods

        public override string ToString()
        {
            return string.Format("aA{0}", Channel);
        }

        public override string RegularExpressionPattern
        {
            // Anchored at both ends, so aA3x or a string of several commands is rejected.
            get { return @"^aA(\d+)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            // A digit run beyond int.MaxValue makes Int32.Parse throw OverflowException instead of
            // TryParse returning false.
            Channel = Int32.Parse(matchAttempt.Groups[1].Value);
            return true;
        }

        public override void Validate()
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
