/*
 * Splits a reply string of semicolon-terminated pieces and matches each piece against the
 * registered parsers. It queues the raw piece under the type of the parser that matched. One
 * ResultBufferParsedParameters queue exists for each distinct ResultBufferParserType value. A
 * consumer takes a queue with GetAndLockQueueByType and must call Unlock on it when done, because
 * its gate stays closed until then.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using System.Text.RegularExpressions;
using System.Threading;

namespace Valvabex.Communication.Structures
{
    public class ResultBuffer : Parseable
    {
        private ResultBufferParsers m_RegisteredParsers = new ResultBufferParsers();
        private Dictionary<ResultBufferParserType, ResultBufferParsedParameters> m_Parsed = new Dictionary<ResultBufferParserType, ResultBufferParsedParameters>();

        /// <summary>
        /// Longest wait for another holder of a queue to call Unlock before GetAndLockQueueByType
        /// gives up.
        /// </summary>
        private TimeSpan m_ParsedLockWaitTimeout;

        public ResultBuffer()
        {
            this.Clear();

            this.m_ParsedLockWaitTimeout = TimeSpan.FromMilliseconds(500.0);
        }

        public void Clear()
        {
            this.m_Parsed.Clear();
            // GetValues also yields alias members such as Peripheral, whose values repeat earlier
            // ones; the ContainsKey check keeps Dictionary.Add from throwing on them. New queues
            // start with their gate open.
            foreach (ResultBufferParserType rbpt in Enum.GetValues(typeof(ResultBufferParserType)))
                if (!this.m_Parsed.ContainsKey(rbpt))
                    this.m_Parsed.Add(rbpt, new ResultBufferParsedParameters(this.m_RegisteredParsers, rbpt));
        }

        public override string RegularExpressionPattern
        {
            get { return @"([\|\`@\w\-\?\+\=\/\./"",{'}:*]+\;)*"; }
        }

        public override bool TryParse(string ToParse)
        {
            String[] SeparateParsableStrings;
            Match MatchAttempt;
            ResultBufferParser Parser;

            if (String.IsNullOrEmpty(ToParse))
                return false;

            if (!this.TryMatch(ToParse, out MatchAttempt))
                return false;

            // E.g. "aA1/0;cB2/1;" splits into "aA1/0", "cB2/1" and a trailing empty piece, which
            // the emptiness check skips.
            SeparateParsableStrings = MatchAttempt.Groups[0].Value.Split(';');
            foreach (String OneOfParsable in SeparateParsableStrings)
            {
                string ParseSingle = OneOfParsable.Trim();
                if (!String.IsNullOrEmpty(ParseSingle))
                {
                    Parser = this.m_RegisteredParsers.TryParse(ParseSingle);
                    // An unmatched piece throws, and pieces queued earlier in the same call stay
                    // queued.
                    if (Parser == null)
                        throw new ArgumentException("Corrupt or unknown data", ParseSingle);
                    AddParsedParameter(Parser, ParseSingle);
                }
            }

            return true;
        }

        protected virtual void AddParsedParameter(ResultBufferParser parser, string resultString)
        {
            this.m_Parsed[parser.ParserType].Add(resultString);
        }

        public ResultBufferParsedParameters GetAndLockQueueByType(ResultBufferParserType Type)
        {
            // Waits up to 500 ms for the gate, then closes it so later callers block until Unlock.
            if (!this.m_Parsed[Type].Lock.WaitOne(this.m_ParsedLockWaitTimeout))
                throw new TimeoutException(String.Format("Can't access '{0}' result buffer queue", Type));
            this.m_Parsed[Type].Lock.Reset();

            return this.m_Parsed[Type];
        }
    }
}
