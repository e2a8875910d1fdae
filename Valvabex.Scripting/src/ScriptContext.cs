/*
 * Per-script execution context holding the scope, events, control, variables, channel, and the
 * optional instrument and product that a running script sees. The public constructor shares the
 * owning script's parameter set and dependency dictionary, reads the channel and the optional
 * instrument from the parameters, and places a runtime wrapper in the scope as 'Runtime'.
 * PreExecution and PostExecution bracket each run under a lock on the scope: the first pushes
 * variables and parameters into it, and the second copies variable values back out.
 */
using System;
using System.Linq;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;

using Microsoft.Scripting.Hosting;

using Valvabex.Communication;

namespace Valvabex.Scripting
{
    public class ScriptContext : IScriptContext
    {
        private ScriptContextRuntime m_RuntimeEnv;
        private ScriptEvents m_Events;
        private ScriptControl m_Control;

        #region Runtime Parameterization and Injection Mechanisms
        private ScriptParameters m_Parameters;
        private ScriptScope m_Scope;
        private Channel m_Channel;
        #endregion

        private object m_InstrumentProxy = null;
        private object m_Product = null;

        /// <summary>
        /// Constructor allocating all of the direct runtime sub-components.
        /// </summary>
        ScriptContext(ScriptScope Scope, IProfiler Profiler)
        {
            m_Scope = Validations.NotNull(Scope, "Scope");
            
            // Wrapper over this context; scripts reach it through the 'Runtime' scope variable.
            m_RuntimeEnv = new ScriptContextRuntime(this);
            // Events are created before control because the control is built on this same events
            // object.
            m_Events = new ScriptEvents(Profiler);
            m_Control = new ScriptControl(m_Events, Profiler);
        }

        /// <summary>
        /// Constructor aggregating the parameters and dependencies of the given script.
        /// </summary>
        public ScriptContext(IScript Script, IProfiler Profiler)
            : this(Validations.NotNull(Script, "Script").Scope, Profiler)
        {
            this.m_Parameters = Script.Parameters;
            // The same dictionary instance as the script's, so dependencies added to the script
            // later are visible here too.
            this.m_DependencyList = Script.DependencyList;
            
            // The channel is read unconditionally, but 'Instrument' is taken only if present; once
            // taken, the set-once Instrument setter rejects any other value.
            m_Channel = Script.Parameters["CommunicationChannel"].AsTypeOf<Channel>();
            if (Script.Parameters.Keys.Contains("Instrument"))
                m_InstrumentProxy = Script.Parameters["Instrument"].Value;

            InitializeScopeContext();
        }

        #region Scope Variable Injection Methods ({VALVABEX_CONTEXT_GUID})

        internal virtual void InitializeScopeContext()
        {
            // Overwrites any existing 'Runtime' variable in the scope.
            ScriptUtils.AddToScope(m_Scope, "Runtime", m_RuntimeEnv, true);
        }

        public virtual void PreExecution()
        {
            //lock created to disallow external clients from writing across pre-execution boundary
            lock (m_Scope)
            {
                Variables.LoadIntoScope(m_Scope, false);
                // Parameters load after variables and both overwrite, so a name present in both
                // ends up with the parameter's value.
                m_Parameters.LoadIntoScope(m_Scope, false);

                Events.Status(this, WorkflowStatus.Setup);
                // Control is reset on every run so that state from an earlier run does not carry
                // over.
                Control.Reset();
            }
        }

        public virtual void PostExecution()
        {
            //lock created to disallow external clients from writing across post-execution boundary
            lock (m_Scope)
            {
                Events.Status(this, WorkflowStatus.Complete);
                // Only names already in Variables are copied back; new globals the script creates
                // are not captured.
                Variables.SaveFromScope(m_Scope);
            }
        }

        #endregion

        #region IScriptContext implementation

        public virtual ScriptEvents Events
        {
            get { return m_Events; }
        }

        public ScriptControl Control
        {
            get { return m_Control; }
            set { m_Control = value; }
        }

        private VariableList m_Variables = new VariableList();

        public virtual VariableList Variables
        {
            get { return m_Variables; }
            set { m_Variables = value; }
        }

        private ScriptCollectionByName m_DependencyList = new ScriptCollectionByName();

        public virtual ScriptCollectionByName DependencyList
        {
            get { return m_DependencyList; }
        }

        public Channel CommunicationChannel
        {
            get
            {
                Validations.NotNull(m_Channel, "CommunicationChannel");
                return m_Channel;
            }
        }

        public object Instrument
        {
            get { return m_InstrumentProxy; }
            set
            {
                // Set-once: a second assignment throws even with the same object, and this check
                // runs before the null check.
                if (m_InstrumentProxy != null)
                    throw new InvalidOperationException("Instrument proxy already assigned and cannot be swapped");

                Validations.NotNull(value, "Instrument");
                m_InstrumentProxy = value;
            }
        }

        public object Product
        {
            get { return m_Product; }
            set
            {
                // The same set-once rule as Instrument.
                if (m_Product != null)
                    throw new InvalidOperationException("Product is already assigned and cannot be swapped");

                Validations.NotNull(value, "Product");
                m_Product = value;
            }
        }

        /// <summary>
        /// Script.Execute attaches this to exceptions to identify the failing script.
        /// </summary>
        public string ProtocolName { get; set; }
        
        public IScriptContextRuntime Runtime
        {
            get
            {
                return m_RuntimeEnv;
            }
        }

        #endregion

        #region IValidate Members

        public void Validate()
        {
            // Only the channel is checked; a missing instrument or product is allowed until the
            // runtime wrapper reads it.
            Validations.NotNull(m_Channel, "Channel");
        }
        #endregion
    }
}
