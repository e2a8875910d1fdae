/*
 * Master side of the file-backed context protocol. It marks the context Idle with an empty error.
 * WaitOne then loops while the file exists, waking on file changes or every 200 ms, and Evaluate
 * compares state, status and error with cached values, raising OnUpdate through Relay when
 * something changed. The loop ends on Complete, when AssertBreak returns true, or when the file
 * disappears, and a reported error is rethrown.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Valvabex.Generics
{
    /// <summary>
    /// Master side of an out of process context.  It creates or takes over the context
    /// and relays the state changes reported by the slave.
    /// </summary>
    public class OutProcMaster : OutProcContextSyncronized
    {
        private OutProcState m_CachedState;
        private Exception m_CachedException;
        /// <summary>
        /// CRC of the last status seen, so an update is raised only when the serialized status
        /// changes.
        /// </summary>
        private uint m_PreviousStatusCRC;
        public event EventHandler<OutProcArgs> OnUpdate;
        private log4net.ILog m_Logger = Log.Initialize();

        public OutProcMaster(string Filename) : base(OutProcContext.Create(Filename))
        {
            base.Set(OutProcState.Idle, ERROR, string.Empty);
        }

        public OutProcMaster(OutProcContext WithContext) : base(WithContext)
        {
            base.Set(OutProcState.Idle, ERROR, string.Empty);
        }

        public void Abort()
        {
            this.Context.Abort();
        }

        protected virtual bool Evaluate(out OutProcArgs Event)
        {
            Event = new OutProcArgs()
            {
                State = this.State
            };

            bool StateChanged = false;

            // Status
            string StatusXML = (string)this.Get(STATUS);
            if (StatusXML != null)
            {
                uint CRC = new CRC().Calculate(Serialization.ToXML(StatusXML));
                if (CRC != this.m_PreviousStatusCRC)
                {
                    this.m_PreviousStatusCRC = CRC;
                    StateChanged = true;
                }
                else
                    StatusXML = null;
            }

            // We always construct a new object, since it is possible for the slave to remove the status container
            Event.Status = StatusXML != null ? Serialization.FromXML<ParameterList>(StatusXML) : null;

            // Error
            string ErrorMessage = (string)this.Get(ERROR);
            // A non-empty error counts as a change on every evaluation, so an error left in the
            // file is relayed each time Evaluate runs.
            if (!string.IsNullOrWhiteSpace(ErrorMessage))
            {
                this.m_CachedException = new InvalidOperationException(ErrorMessage);
                Event.Error = this.m_CachedException;
                StateChanged = true;
            }

            // state
            if (!StateChanged && this.m_CachedState == Event.State)
                return false;

            this.m_Logger.DebugFormat("State changed from {0} to {1}", this.m_CachedState, Event.State);
            this.m_CachedState = Event.State;
            return true;
        }

        protected virtual void Relay(OutProcArgs Event)
        {
            // With no subscribers nothing is raised; handler exceptions are logged as warnings so
            // they cannot stop WaitOne.
            if (this.OnUpdate == null)
                return;

            try
            {
                this.OnUpdate(this, Event);
            }
            catch (Exception E)
            {
                this.m_Logger.Warn(E.Message);
            }
        }

        public virtual void WaitOne(Func<bool> AssertBreak = null, TimeSpan? Timeout = null)
        {
            Stopwatch Elapsed = new Stopwatch();
            Elapsed.Start();
            var Event = new OutProcArgs();
            bool StateChangeCheck = true;

            while (this.Context.IsActive)
            {
                // StateChangeCheck forces one evaluation on the first pass even without a file
                // event; later, a watcher timeout with no change skips evaluation.
                bool WaitState = this.ContextWatcher.WaitOne(TimeSpan.FromMilliseconds(200)) || StateChangeCheck;

                if (AssertBreak != null && AssertBreak())
                    break;

                // The timeout applies only while the last evaluated state is below Ready in the
                // enum's order; once it is reached, the master waits without limit.
                if (Timeout.HasValue && Elapsed.Elapsed > Timeout.Value && Event.State < OutProcState.Ready)
                    throw new TimeoutException();

                if (WaitState)
                {
                    if (this.Evaluate(out Event))
                        this.Relay(Event);

                    if (OutProcState.Complete == Event.State)
                        break;

                    StateChangeCheck = false;
                }
            }
            this.m_Logger.DebugFormat("Completed in {0}", Elapsed.Elapsed.ToString());

            // Thrown after the elapsed time is logged, so the caller receives the slave's message
            // as an InvalidOperationException.
            if (Event.Error != null)
                throw Event.Error;
        }
    }
}
