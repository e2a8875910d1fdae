/*
 * Composite command that repeats a list of child commands. Children are appended with AddCommand
 * and written in insertion order inside braces, followed by A and the iteration count. For
 * example, children |B10 and |B20 with Iterations 3 give {|B10|B20}A3.
 */
using System.Collections.Generic;
using System.Text;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class CommandLoop : Command
    {
        #region Properties

        public int Iterations
        {
            get;
            set;
        }

        #endregion //Properties

        #region Methods

        public void AddCommand(Command cmd)
        {
            // Null children are rejected here, so ToString can call ToString on every entry
            // without checking.
            Validations.NotNull(cmd, "cmd");
            m_commands.Add(cmd);
        }

        public override string ToString()
        {
            // The preconditions are checked at serialization time, not in AddCommand or Validate,
            // so an empty loop or an Iterations value of 0 or less is only caught here.
            Validations.IsTrue(m_commands.Count > 0, "No commands specified within loop");
            Validations.IsTrue(Iterations > 0, "Iterations must be greater than 0");

            var resultBuffer = new StringBuilder();
            resultBuffer.Append("{");

            foreach (var cmd in m_commands)
            {
                // Each child writes its own text, so nested loops nest their braces.
                resultBuffer.Append(cmd.ToString());
            }

            resultBuffer.Append("}");

            resultBuffer.AppendFormat("A{0}", Iterations);

            return resultBuffer.ToString();
        }

        public override void Validate()
        {
        }

        public override string RegularExpressionPattern
        {
            get { throw new System.NotImplementedException(); }
        }

        public override bool TryParse(string ToParse)
        {
            throw new System.NotImplementedException();
        }

        #endregion //Methods

        #region Data Members

        private readonly List<Command> m_commands = new List<Command>();

        #endregion //Data Members
    }
}
