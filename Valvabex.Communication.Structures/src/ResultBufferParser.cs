using System;
using System.Text.RegularExpressions;
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Base class used for creating parsers which parse UART and other result data structures.
    /// </summary>
    public abstract class ResultBufferParser : Parseable
    {
        private ResultBufferParserType m_ParserType;
        private String m_ToParse = null;

        /// <summary>
        /// Set on every attempt, including failed ones, so it holds the most recent match.
        /// </summary>
        protected Match MatchAttempt;

        /// <summary>
        /// Protected constructor of <c>class ResultBufferParser</c>
        /// </summary>
        /// <param name="ParserType">Varible denoting type of parser.</param>
        protected ResultBufferParser(ResultBufferParserType ParserType)
        {
            this.m_ParserType = ParserType;
        }

        public override Boolean TryParse(String ToParse)
        {
            if (!this.TryMatch(ToParse, out this.MatchAttempt))
                return false;

            // ToParse is updated only when the pattern matches.
            this.m_ToParse = ToParse;

            return true;
        }

        /// <summary>
        /// Variable holding type of parser.
        /// </summary>
        public ResultBufferParserType ParserType
        {
            get { return this.m_ParserType; }
        }

        public String ToParse
        {
            get { return this.m_ToParse; }
        }
    }
}
