/*
 * Shares parameters between processes through a serialized file, with reads and writes guarded by
 * a named mutex derived from the file name. Create makes the master context and writes it to the
 * file; Open deserializes it in another process, optionally retrying until a timeout. Update
 * writes the local properties back, Refresh replaces them with those in the file, and IsActive
 * reports whether the file still exists. Only the created instance deletes the file, on Abort or
 * finalization.
 */
using log4net;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Valvabex.Generics
{
    /// <summary>
    /// This is an out of process context provider.  This class allows two processes
    /// to communicate via a file.  The file can be locked to allow mutually exclusive access. 
    /// If a master / slave sync is desired, use OutProcContextSyncronized
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(ParameterList))]
    public sealed class OutProcContext
    {
        /// <summary>
        /// Not a data member, so contexts read back from the file keep it false and never delete
        /// the file.
        /// </summary>
        private bool m_IsMaster = false;

        [DataMember]
        public IParameters Properties { get; private set; }

        [DataMember]
        public string Filename { get; internal set; }

        [DataMember]
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Starts with a temp file name, an empty list and a one-second mutex timeout; Create then
        /// overrides the file name.
        /// </summary>
        private OutProcContext()
        {
            this.Filename = Path.GetTempFileName();
            this.Properties = new ParameterList();
            this.Timeout = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// A finalizer must not throw, so any failure of Abort is swallowed.
        /// </summary>
        ~OutProcContext()
        {
            try { this.Abort(); } catch { }
        }

        internal void Abort()
        {
            new MutexExecution(this.Filename, () =>
            {
                if (m_IsMaster)
                {
                    if (File.Exists(this.Filename))
                        File.Delete(this.Filename);
                }
            }, this.Timeout);
        }

        /// <summary>
        /// With no name given, a new temporary file is used; the context is built and written while
        /// holding the file's mutex, waiting up to three seconds.
        /// </summary>
        internal static OutProcContext Create(string ContextFilename = null)
        {
            if (string.IsNullOrWhiteSpace(ContextFilename))
                ContextFilename = Path.GetTempFileName();

            OutProcContext Context = null;

            new MutexExecution(ContextFilename, () =>
            {
                Context = new OutProcContext { Filename = ContextFilename };
                Context.m_IsMaster = true;
                Serialization.ToFile(ContextFilename, Context);
            }, TimeSpan.FromSeconds(3));

            return Context;
        }

        public static OutProcContext Open(string ContextFilename)
        {
            Validations.NotNullNorEmpty(ContextFilename, "ContextFilename");
            // The file must already exist; Open never creates it.
            Validations.IsTrue(File.Exists(ContextFilename), "ContextFilename");

            OutProcContext Opened = null;

            new MutexExecution(ContextFilename, () =>
            {
                Opened = Serialization.FromFile<OutProcContext>(ContextFilename);
                Opened.Filename = ContextFilename;
            }, TimeSpan.FromSeconds(3));

            return Opened;
        }

        /// <summary>
        /// Polls the plain Open every 100 ms on a background task, logging each failure as a
        /// warning, until it succeeds or Timeout elapses; on timeout it sets the flag that stops
        /// the loop and throws TimeoutException.
        /// </summary>
        public static OutProcContext Open(string ContextFilename, TimeSpan Timeout)
        {
            OutProcContext Opened = null;
            ILog Logger = Log.Initialize();
            bool Abort = false;
            Task OpenContext = Task.Factory
                .StartNew(() =>
                {
                    while (!Abort && Opened == null)
                        try
                        {
                            Thread.Sleep(100);
                            Opened = Open(ContextFilename);
                        }
                        catch (Exception E)
                        {
                            Logger.Warn(E.Message);
                        }
                });

            if (OpenContext.Wait(Timeout))
                return Opened;

            Abort = true;
            throw new TimeoutException("Context unavailable");
        }

        public bool IsActive
        {
            get
            {
                if (string.IsNullOrEmpty(this.Filename)) // context is in-proc
                    return false;

                bool IsActive = false;

                new MutexExecution(this.Filename, () =>
                {
                    IsActive = File.Exists(this.Filename);
                }, this.Timeout);

                return IsActive;
            }
        }

        /// <summary>
        /// Writes the whole context over the file; if the file is gone, which IsActive treats as
        /// inactive, the update is logged and skipped rather than recreating it.
        /// </summary>
        public void Update()
        {
            Validations.NotNullNorEmpty(this.Filename, "Filename");

            new MutexExecution(this.Filename, () =>
            {
                if (!File.Exists(this.Filename))
                {
                    Log.Initialize().Debug(this.Filename + " not found, ignoring update");
                    return;
                }
                    
                Serialization.ToFile(this.Filename, this);
            }, this.Timeout);
        }

        public void Refresh()
        {
            Validations.NotNullNorEmpty(this.Filename, "Filename");

            new MutexExecution(this.Filename, () =>
            {
                if (!File.Exists(this.Filename)) // protect against the race condition from another slave deleting the context after we check IsActive
                {
                    Log.Initialize().Debug(this.Filename + " not found, ignoring refresh");
                    return;
                }

                var Refreshed = Serialization.FromFile<OutProcContext>(this.Filename);
                // Only Properties are taken from the file; Filename and Timeout stay local.
                this.Properties = Refreshed.Properties;
            }, this.Timeout);
        }
    }
}
