/*
 * Matches motion event replies such as "mB2G5/1", passing the MotionEvents type and only this
 * pattern to ResultBufferEventsParser.
 */
namespace Valvabex.Communication.Structures
{
    public class ResultBufferMotionEventsParser : ResultBufferEventsParser
    {
        public ResultBufferMotionEventsParser()
            : base(ResultBufferParserType.MotionEvents)
        { }

        public override string RegularExpressionPattern
        {
            get { return @"^mB(\d+)G(\d+)/(\d+)$"; }
        }
    }
}
