using Valvabex.Scripting;
using Valvabex.Generics.Business;
using Valvabex.Communication;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Provide container and interface for instrument proxy context.
    /// </summary>
    /// <remakrs>
    /// All constituents are public in nature.  After successful instantiation 
    /// the instrument proxy should mature to a read only state.
    /// </remakrs>
    public class InstrumentProxyContext : IInstrumentContext
    {
        /// <summary>
        /// Volatile so that other threads reading the context see the latest reference.
        /// </summary>
        internal volatile IScriptContext Context;
        internal volatile IScriptContextRuntime RuntimeContext;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ProxyContext"></param>
        /// <param name="ProxyRuntimeContext"></param>
        public InstrumentProxyContext(IScriptContext ProxyContext, IScriptContextRuntime ProxyRuntimeContext)
            : base()
        {
            // Both contexts must be non-null at construction; the accessors validate them again on
            // every read.
            Context = Validations.NotNull(ProxyContext, "Context");
            RuntimeContext = Validations.NotNull(ProxyRuntimeContext, "RuntimeContext");
        }

        public IScriptEvents Events
        {
            get
            {
                // Every accessor calls Validate first, so a context whose parts have gone invalid
                // throws on access instead of returning stale members.
                Validate();
                return Context.Events;
            }
        }

        public virtual Channel CommunicationChannel
        {
            get
            {
                Validate();
                return Context.CommunicationChannel;
            }
        }

        public IWorkflowControl Control
        {
            get
            {
                Validate();
                return RuntimeContext.Control;
            }
        }

        #region IValidate members
        public void Validate()
        {
            Validations.NotNull(Context, "Context").Validate();
            Validations.NotNull(RuntimeContext, "RuntimeContext").Validate();
        }
        #endregion
    }
}
