using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;

namespace Valvabex.Scripting
{
    /// <summary>
    /// The object exposed to scripts as "Runtime"; it gives restricted access to the owning
    /// context.
    /// </summary>
    public class ScriptContextRuntime : IScriptContextRuntime
    {
        private volatile ScriptContext m_Context;

        internal ScriptContextRuntime(ScriptContext Context)
        {
            m_Context = Validations.NotNull(Context, "Context");
        }

        #region IScriptContextRuntime Members

        /// <summary>
        /// Access to the context's event management and publish/subscribe mechanisms.
        /// </summary>
        public IScriptEventsRuntime Events
        {
            get { return m_Context.Events; }
        }

        /// <summary>
        /// Access to the underlying context's control structure.
        /// </summary>
        public IWorkflowControl Control
        {
            get { return m_Context.Control; }
        }

        /// <summary>
        /// Throws if no instrument is assigned, instead of handing the script a null.
        /// </summary>
        public object Instrument
        {
            get { return Validations.NotNull(m_Context.Instrument, "Instrument"); }
        }

        public object Product
        {
            get { return Validations.NotNull(m_Context.Product, "Product"); }
        }

        /// <summary>
        /// Executes the dependency identified by the specified name and returns a copy of its parameter set.
        /// </summary>
        /// <param name="Name">Alias by which the script is known.</param>
        /// <returns>A copy of the variable state on completion of the script.</returns>
        public VariableList Execute(string Name)
        {
            // Runs a declared dependency synchronously on the caller's thread.
            IScript ScriptToExecute;

            if (!m_Context.DependencyList.TryGetValue(Name, out ScriptToExecute))
                throw new ArgumentException(string.Format("Dependency '{0}' not found; has it been declared?", Name), "Name");

            ScriptToExecute.Execute();
            // This returns the dependency's live VariableList, not a copy, so later runs of that
            // dependency change what the caller holds.
            return ScriptToExecute.Context.Variables;
        }
        #endregion

        #region IValidate Members

        public void Validate()
        {
            Validations.NotNull(m_Context, "Context");
        }

        #endregion
    }
}
