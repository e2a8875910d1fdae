using System;
using System.Linq;

namespace Valvabex.Generics
{
    /// <summary>
    /// Base for both ends of a context: state, status and error travel as named properties in the
    /// shared file.
    /// </summary>
    public abstract class OutProcContextSyncronized
    {
        /// <summary>
        /// This is the built in parameter name to store the state of the OutProc context
        /// </summary>
        public const string STATE = "Context/STATE";

        ///<summary>
        /// This is the status available when the state is set to OutProcState.Busy
        /// </summary>
        public const string STATUS = "Context/Status";

        /// <summary>
        /// This is the error available when the state is OutProcState.Complete
        /// </summary>
        public const string ERROR = "Context/Error";

        protected OutProcContextSyncronized(OutProcContext WithContext)
        {
            this.Context = Validations.NotNull(WithContext, "Context");
            // The watcher signals writes to the shared file so waiters wake early instead of only
            // on polling.
            this.ContextWatcher = new FileWatcher(this.Context.Filename, 
                System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess);
        }

        protected virtual OutProcContext Context { get; set; }
        protected FileWatcher ContextWatcher { get; private set; }

        /// <summary>
        /// Sets the state of the context, optionally along with an external property
        /// </summary>
        public virtual void Set(OutProcState State, string Name = null, object Value = null)
        {
            // Once the context file is gone, every Set is silently ignored.
            if (!this.Context.IsActive)
                return;

            if (Name != null)
                this.Context.Properties.AddAsParameter(Name, Value);

            // The state is written after the optional property so both reach the file in one
            // Update.
            this.Context.Properties.AddAsParameter(STATE, State.ToString());
            this.Context.Update();
        }

        /// <summary>
        /// Refreshes the context and gets an external parameter
        /// If the context is not available, return null
        /// </summary>
        public virtual object Get(string Name)
        {
            if (!this.Context.IsActive)
                return null;

            // Every read reloads the file, so values reflect the other process's latest write.
            this.Context.Refresh();
            if (this.Context.Properties.TryGetValue(Name, out var Result))
                return Result.Value;

            return null;
        }
        public virtual string[] Keys
        {
            get
            {
                if (!this.Context.IsActive)
                    return new string[] { };

                this.Context.Refresh();
                return this.Context.Properties.Keys.ToArray();
            }
        }

        public virtual string Filename => this.Context.Filename;
        public OutProcState State
        {
            get
            {
                // A missing or unparsable state reads as Unknown rather than throwing.
                string State = (string)this.Get(STATE);
                if (State == null)
                    return OutProcState.Unknown;

                if (!Enum.TryParse(State, out OutProcState Result))
                    Result = OutProcState.Unknown;

                return Result;
            }
        }
    }
}
