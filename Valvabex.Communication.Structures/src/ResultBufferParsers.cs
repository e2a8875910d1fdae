/*
 * Keeps one process-wide parser for each ResultBufferParserType and picks the parser for a reply
 * string. The static constructor registers the built-in parsers once, before any instance or
 * static member is used, and Register can later replace the entry for a type. Every
 * ResultBufferParsers instance reads the same static dictionary, so a parser's parsed properties
 * are shared across all callers.
 */
using System;
using System.Collections.Generic;

namespace Valvabex.Communication.Structures
{
    public class ResultBufferParsers
    {
        private static Dictionary<ResultBufferParserType, ResultBufferParser> m_Parsers;

        static ResultBufferParsers()
        {
            ResultBufferParsers.m_Parsers = new Dictionary<ResultBufferParserType, ResultBufferParser>();

            ResultBufferParsers.Register(new ResultBufferDataAcquisitionResultParser());
            ResultBufferParsers.Register(new ResultBufferMotionAxisInfoParser());
            ResultBufferParsers.Register(new ResultBufferMotionEventsParser());
            ResultBufferParsers.Register(new ResultBufferUnderrunEventsParser());
            ResultBufferParsers.Register(new ResultBufferInterlockEventsParser());
            ResultBufferParsers.Register(new ResultBufferGPIOParser());
            ResultBufferParsers.Register(new ResultBufferDataAcquisitionChannelTypeParser());
            ResultBufferParsers.Register(new ResultBufferNVSDataParser());
            ResultBufferParsers.Register(new ResultBufferFWParametersParser());
            ResultBufferParsers.Register(new ResultBufferFPGAParametersParser());
            ResultBufferParsers.Register(new ResultBufferPeripheralParser());
            ResultBufferParsers.Register(new ResultBufferSIDDataParser());
            ResultBufferParsers.Register(new ResultBufferControlNotificationParser());
            ResultBufferParsers.Register(new ResultBufferEncoderEventsParser());
            ResultBufferParsers.Register(new ResultBufferRFIDDataParser());
            ResultBufferParsers.Register(new ResultBufferBarcodeDataParser());
            ResultBufferParsers.Register(new ResultBufferMachineVisionDataParser());
            ResultBufferParsers.Register(new ResultBufferPowerOffEventParser());
            ResultBufferParsers.Register(new ResultBufferDiagnosticsMessageEventParser());
            ResultBufferParsers.Register(new ResultBufferPeripheralLaserParser());
        }

        /// <summary>
        /// Static method used for registering UART data result parser.
        /// </summary>
        /// <param name="Parser">Result data parser.</param>
        public static void Register(ResultBufferParser Parser)
        {
            // Replaces any parser already held for the same type, so the last one registered wins;
            // an alias such as Peripheral shares its slot with PeripheralInfo.
            if (ResultBufferParsers.m_Parsers.ContainsKey(Parser.ParserType))
                ResultBufferParsers.m_Parsers[Parser.ParserType] = Parser;
            else
                ResultBufferParsers.m_Parsers.Add(Parser.ParserType, Parser);
        }

        public ResultBufferParser TryParse(String ToParse)
        {
            // Tries parsers in dictionary enumeration order and stops at the first match. When two
            // patterns could accept the same string, that order decides which parser gets it, and
            // so which ResultBuffer queue.
            foreach (ResultBufferParserType Key in m_Parsers.Keys)
            {
                ResultBufferParser RetVal = m_Parsers[Key];
                if (RetVal.TryParse(ToParse))
                    return RetVal;
            }

            // Null tells ResultBuffer.TryParse that the piece is unknown, and it turns that into
            // an ArgumentException.
            return null;
        }
    }
}
