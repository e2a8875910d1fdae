/*
 * Emits a raw-code element's stored text unchanged, followed by a newline, so the text lands in
 * the generated Python exactly as it was written.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Execute
{
    public class RawCodeStyler : PythonStyler
    {
    	public RawCodeStyler()
        {
            Name = ProtocolStylerDefaults.Execute.Rawcode.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            IParameter protocol;
            // A missing Code key fails this check before any text is read.
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Execute.Rawcode.Value, out protocol), ProtocolStylerDefaults.Execute.Rawcode.Value);
            return protocol.AsString + Environment.NewLine;
        }
    }
}
