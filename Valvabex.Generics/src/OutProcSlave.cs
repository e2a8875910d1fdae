/*
 * Slave side of the file-backed context protocol: it opens an existing context, marks it Ready,
 * reports progress as Busy with a serialized status and errors as Complete with the message.
 * WaitOne blocks while the context file exists, checking AssertBreak after each file change or 200
 * ms wait.
 */
using System;
using System.Threading;

namespace Valvabex.Generics
{
    public class OutProcSlave : OutProcContextSyncronized
    {
        protected OutProcState CachedState { get; set; }

        private TimeSpan m_PollingInterval = TimeSpan.FromMilliseconds(100); 

        public OutProcSlave(string Filename, TimeSpan Timeout) 
            : base(OutProcContext.Open(Filename, Timeout))
        {
            base.Set(OutProcState.Ready);
        }

        public OutProcSlave(OutProcContext Context) : base(Context)
        {
            base.Set(OutProcState.Ready);
        }

        public void Status(IParameters Payload)
        {
            base.Set(OutProcState.Busy, STATUS, Serialization.ToXML((ParameterList)Payload));
        }

        public void Error(Exception Payload)
        {
            base.Set(OutProcState.Complete, ERROR, Payload.Message);
        }

        public virtual void WaitOne(Func<bool> AssertBreak = null)
        {
            while (this.Context.IsActive)
            {
                if (AssertBreak != null && AssertBreak())
                    break;

                this.ContextWatcher.WaitOne(TimeSpan.FromMilliseconds(200));
            }
        }
    }
}
