#region Using directives

using System;
using System.Linq;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer.PythonStylers.Workflow
{
    /// <summary>
    /// Implements 'Pause' and 'Pause(ms)'
    /// </summary>
    public class PauseStyler : PythonStyler
    {
        public PauseStyler()
            : base()
        {
            Name = ProtocolStylerDefaults.Workflow.Pause.Name;
            // The ID is derived from Name, so it stays the same across runs.
            ID = Valvabex.Generics.GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }

        #region IProtocolElementStyler Members

        /// <summary>
        /// Styles back a Pause command. The duration is taken from parameter "Duration" which must be of type TimeSpan
        /// </summary>
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();

            Validations.NotNull(ToStyle, "ToStyle").Validate();

            IParameter _duration;
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Workflow.Pause.Value, out _duration), ProtocolStylerDefaults.Workflow.Pause.Value);
            // TimeSpan.MaxValue stands for a pause with no set length and is styled as a call with
            // no argument.
            TimeSpan _ts = _duration.AsValueTypeOf<TimeSpan>();

            // Trap our magic value for 'Anytime'
            if (_ts != TimeSpan.MaxValue)
            {
                // Example: 1.5 s gives "Runtime.Control.Pause(1500)".
                return string.Format("Runtime.Control.Pause({0})", _ts.TotalMilliseconds) + Environment.NewLine;
            }
            else
            {
                return "Runtime.Control.Pause()" + Environment.NewLine;
            }
        }
        #endregion
    }
}
