/*
 * Registry of controller components for one host instrument, keyed by interface type. Lifecycle
 * calls are fanned out to every registered controller, with one Execute counted per controller.
 * Add and GetController both lock the dictionary. A lookup also counts a Read and can pause the
 * host for step tracing.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Protocols;

namespace Valvabex.Instruments
{
    public class InstrumentControllers : IComponent
    {
        private IInstrument m_Host;
        /// <summary>
        /// Keyed by the TController type argument rather than the controller's runtime type, so
        /// each key holds at most one controller.
        /// </summary>
        private readonly Dictionary<Type, IComponent> m_Controllers = new Dictionary<Type, IComponent>();
        private ComponentErrorHandling m_ErrorHandling;

        public InstrumentControllers(IInstrument Host)
        {
            this.m_Host = Host;
        }

        /// <summary>
        /// A null controller is rejected. Registering under an existing key replaces the earlier
        /// controller: Add&lt;IBarcodeController&gt;(a) followed by
        /// Add&lt;IBarcodeController&gt;(b) leaves b.
        /// </summary>
        public void Add<TController>(IComponent Controller)
        {
            lock (this.m_Controllers)
            {
                Validations.NotNull(Controller, "Controller");
                Type type = typeof(TController);
                if (this.m_Controllers.ContainsKey(type))
                {
                    this.m_Controllers[type] = Controller;
                }
                else
                {
                    this.m_Controllers.Add(type, Controller);
                }

                // An Exclusive count is recorded for each registration, inside the lock and after
                // the store.
                this.m_Host.Profiler.Increment(ProfilerOperationType.Exclusive);

            }
        }

        public TController GetController<TController>()
            where TController : IComponent
        {
            lock (this.m_Controllers)
            {
                Type type = typeof(TController);
                this.m_Host.Profiler.Increment(ProfilerOperationType.Read);

                // Pauses only when the protocol has StepTrace set, DebugStep clear, and the
                // profiler is not exclusive. This runs before the existence check, so a missing
                // type still pauses and then throws.
                if (this.m_Host.Protocol != null && (this.m_Host.Protocol.Attributes & ProtocolAttributes.StepTrace) != 0
                    && (this.m_Host.Protocol.Attributes & ProtocolAttributes.DebugStep) == 0 && !this.m_Host.Profiler.IsExclusive)
                {
                    this.m_Host.Context.Events.Message(this, string.Format("Tracing: {0} request", type.Name));
                    this.m_Host.Context.Control.Pause();
                }

                if (!this.m_Controllers.ContainsKey(type))
                {
                    // Unknown types throw ArgumentException with the type's name.
                    throw new ArgumentException(string.Format("Controller of type '{0}' not found", type.Name));
                }

                // Add accepts any IComponent, so this cast throws InvalidCastException when the
                // stored component does not implement TController.
                return (TController)this.m_Controllers[type];
            }
        }

        #region IComponent Members

        /// <summary>
        /// Calls each controller in dictionary order and counts an Execute before each call.
        /// </summary>
        public virtual void Initialize()
        {
            foreach (IComponent controller in this.m_Controllers.Values)
            {
                this.m_Host.Profiler.Increment(ProfilerOperationType.Execute);
                controller.Initialize();
            }
        }

        public void Sleep(params object[] Parameters)
        {
            foreach (IComponent controller in this.m_Controllers.Values)
            {
                this.m_Host.Profiler.Increment(ProfilerOperationType.Execute);
                controller.Sleep(Parameters);
            }
        }

        public virtual void Shutdown()
        {
            foreach (IComponent controller in this.m_Controllers.Values)
            {
                this.m_Host.Profiler.Increment(ProfilerOperationType.Execute);
                controller.Shutdown();
            }
        }

        /// <summary>
        /// The setter stores the value and copies it to every controller registered at that moment.
        /// </summary>
        public ComponentErrorHandling ErrorHandling
        {
            get
            {
                return this.m_ErrorHandling;
            }
            set
            {
                this.m_ErrorHandling = value;
                foreach (IComponent controller in this.m_Controllers.Values)
                {
                    this.m_Host.Profiler.Increment(ProfilerOperationType.Execute);
                    controller.ErrorHandling = value;
                }
            }
        }

        #endregion
    }
}
