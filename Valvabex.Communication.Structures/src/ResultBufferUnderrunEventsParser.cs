/*
 * Matches underrun replies such as "mB1N-4/0"; the N, where motion events have G, keeps the two mB
 * patterns apart.
 */
namespace Valvabex.Communication.Structures
{
    public class ResultBufferUnderrunEventsParser : ResultBufferEventsParser
    {
        public ResultBufferUnderrunEventsParser()
            : base(ResultBufferParserType.UnderrunEvents)
        { }

        public override string RegularExpressionPattern
        {
            get { return @"^mB(\d+)N(-?\d+)/(\d+)$"; }
        }
    }
}
