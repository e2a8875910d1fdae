/*
 * Abstract base for outgoing commands: each subclass supplies its own text form through ToString,
 * its own parsing as a Parseable, and its own Validate.
 */
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public abstract class Command : Parseable, ICommand
    {
        protected Command()
        {
        }

        #region ICommand Members

        public abstract override string ToString();

        public abstract void Validate();
        #endregion

        #region Methods

        #endregion
    }
}
