/*
 * Turns an event-message element into one Python call line, Runtime.Events.Message, with the
 * stored text inside a triple-quoted string.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Events
{
    public class MessageStyler : PythonStyler
    {
    	public MessageStyler()
        {
            Name = ProtocolStylerDefaults.Events.Message.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            IParameter message;
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Events.Message.Value, out message), ProtocolStylerDefaults.Events.Message.Value);
            // Backslashes are doubled before quotes are escaped, so the added escapes are not
            // doubled themselves. Escaping quotes also keeps a trailing quote from merging with
            // the closing triple quote: the text say "hi" gives Runtime.Events.Message("""say
            // \"hi\"""").
            var msg = message.AsString.Replace("\\", "\\\\").Replace("\"", "\\\"");
            return string.Format("Runtime.Events.Message(\"\"\"{0}\"\"\")", msg) + Environment.NewLine;
        }
    }
}
