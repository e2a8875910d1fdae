/*
 * Abstract base for DLR-hosted scripts; each instance owns one runtime, one scope and one context
 * and drives compiling and running. Construction validates the parameters, builds the runtime from
 * the derived Setup, asks the derived Engine for a scope, and then wraps the script in a
 * ScriptContext; each step reads what the one before produced. Assigned code goes through a
 * rendering hook before it is stored, and each compile or run creates a new ScriptSource from it.
 * Compile and Execute lock the instance and call Validate first, and on failure they attach the
 * failing script line to the exception before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;

using Microsoft.Scripting.Hosting;

using Valvabex.Products;

namespace Valvabex.Scripting
{
    #region Script Base Class

    public abstract class Script : IScript
    {
        #region Base Data

        /// <summary>
        /// Generated once per instance, so the script keeps a stable identity for its lifetime.
        /// </summary>
        private Guid m_ID = Guid.NewGuid();

        private ScriptRuntime m_Runtime;
        private ScriptScope m_Scope;

        /// <summary>
        /// Replaceable through the Context setter; both the getter and the setter reject null.
        /// </summary>
        private ScriptContext m_Context;

        private ScriptParameters m_Params;

        #endregion

        #region Resource Access

        public abstract ScriptEngine Engine { get; }
        public abstract ScriptRuntimeSetup Setup { get; }

        protected log4net.ILog Logger = Valvabex.Generics.Log.Initialize();

        #endregion

        #region Constructor

        protected Script(ScriptParameters Params, IProfiler Profiler)
        {
            try
            {
                Logger.DebugFormat("New script constructed, parameters: {0}", Params.ToString());
                m_Params = Validations.NotNull<ScriptParameters>(Params, "Params");
                m_Params.Validate();

                // The runtime must exist before the scope is made, because a derived Engine getter
                // may build on Runtime, as IronPythonScript does.
                m_Runtime = new ScriptRuntime(Validations.NotNull(Setup, "Setup"));
                m_Scope = Validations.NotNull(this.Engine, "Engine").CreateScope();
                // Last step, because the context constructor reads this script's Scope, Parameters
                // and DependencyList.
                m_Context = new ScriptContext(this, Profiler);
            }
            catch (Exception Exc)
            {
                // Logged and rethrown unchanged, so the caller still sees the construction
                // failure.
                Logger.Error(Exc);
                throw;
            }
        }

        #endregion

        #region Interface Implementation

        public Guid ID
        {
            get
            {
                return m_ID;
            }
        }

        public string Name { get; private set; }

        public virtual ScriptParameters Parameters
        {
            get
            {
                return m_Params;
            }
        }

        private ScriptCollectionByName m_DependencyList = new ScriptCollectionByName();

        public virtual ScriptCollectionByName DependencyList
        {
            get
            {
                return m_DependencyList;
            }
        }

        public virtual ScriptRuntime Runtime
        {
            get
            {
                return m_Runtime;
            }
        }

        public virtual ScriptScope Scope
        {
            get
            {
                return Validations.NotNull(m_Scope, "Scope");
            }
        }

        public virtual ScriptContext Context
        {
            get
            {
                return Validations.NotNull(m_Context, "Context");
            }
            set
            {
                m_Context = Validations.NotNull<ScriptContext>(value, "Context");
            }
        }

        protected virtual ScriptSource Source
        {
            get
            {
                // A new ScriptSource is created on each access from the stored, already rendered
                // code; null or empty code is rejected here, not when Code is set.
                return Validations.NotNull(this.Engine, "Engine").CreateScriptSourceFromString(Validations.NotNullNorEmpty(Code, "Code"));
            }
        }

        /// <summary>
        /// Hook applied by the Code setter; the base keeps the code as given, and derived engines
        /// may prepend generated text.
        /// </summary>
        protected virtual string ApplyCodeValidationAndRenderingAutomata(string Code)
        {
            return Code;
        }

        public virtual void Validate()
        {
            try
            {
                // Makes types from the assembly that defines the concrete script class available
                // to script code.
                this.Engine.Runtime.LoadAssembly(System.Reflection.Assembly.GetAssembly(this.GetType()));

                List<string> SearchPaths = new List<string>();
                SearchPaths.Add(Environment.CurrentDirectory);
                IProduct ProductRunner = Context.Product as IProduct;

                // The product's bins path is added only when the context's product is an IProduct
                // with a non-null PathBins; otherwise only the current directory is searched.
                string EntryPath = ProductRunner == null ? null : ProductRunner.PathBins;
                if (EntryPath != null)
                    SearchPaths.Add(EntryPath);
                this.Engine.SetSearchPaths(SearchPaths.ToArray());

                // The optional 'Assemblies' parameter must hold a string array of assembly names;
                // each name is loaded with Assembly.Load into this runtime.
                if (Parameters.ContainsKey("Assemblies"))
                    foreach (string AssemblyName in (string[])Parameters["Assemblies"].Value)
                    {
                        System.Reflection.AssemblyName AsmName = new System.Reflection.AssemblyName(AssemblyName);
                        m_Runtime.LoadAssembly(System.Reflection.Assembly.Load(AsmName));
                    }
            }
            catch (Exception ex)
            {
                Logger.Error("Validation Error", ex);
                throw;
            }
        }

        protected virtual void ParseScriptEngineException(ref Exception ToParse)
        {
            // Any failure here, such as text with no digits or a line out of range, is swallowed
            // so the caller can still rethrow the original exception.
            try
            {
                string ExceptionString = Engine.GetService<ExceptionOperations>().FormatException(ToParse);
                int LineOfCode = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ExceptionString, @"\d+").Value);
                string LineOfCodeString = Source.GetCodeLine(LineOfCode).Trim();
                ToParse.AttachData(ExceptionMetaDataType.Script, string.Format("Line #{0} : {1}", LineOfCode, LineOfCodeString));
            }
            catch
            { }
        }

        public virtual void Compile()
        {
            // Locking the instance serialises Compile and Execute calls on the same script.
            lock (this)
            {
                try
                {
                    // Runs first so search paths and referenced assemblies are in place before the
                    // code is compiled.
                    Validate();
                    Validations.NotNull(Source, "Source").Compile();
                }
                catch (Exception Exc)
                {
                    ParseScriptEngineException(ref Exc);
                    Logger.Error("Compilation Error", Exc);
                    throw;
                }
            }
        }

        public virtual void Execute()
        {
            lock (this)
            {
                // Called outside the try, so a validation failure is neither published as an event
                // nor followed by PostExecution.
                Validate();
                try
                {
                    // Loads variables and parameters into the scope, announces Setup and resets
                    // control before the Start status is raised; the finally block runs
                    // PostExecution, which saves variables back even after a failure.
                    Context.PreExecution();
                    Context.Events.Status(this, WorkflowStatus.Start);
                    Validations.NotNull(Source, "Source").Execute(Scope);
                }
                catch (Exception Exc)
                {
                    // Only the innermost exception is annotated and published; the original
                    // exception is the one rethrown.
                    Exception InnerException = Exc.GetInnerMostException();
                    ParseScriptEngineException(ref InnerException);
                    // The context's protocol name is attached so the metadata identifies which
                    // script failed.
                    InnerException.AttachData(Generics.Exceptions.ExceptionMetaDataType.ObjectID, Context.ProtocolName);
                    Context.Events.Publish(this, new Event(EventType.ExceptionThrown, WorkflowStatus.Failure, new TimeStampedException(InnerException)));
                    throw;
                }
                finally { Context.PostExecution(); }
            }
        }
        #endregion

        #region Script Implementation

        private string m_Code;

        [DataMember]
        public virtual string Code
        {
            get
            {
                return m_Code;
            }
            set
            {
                // The stored value is the rendered code, so the getter can return more than was
                // assigned, for example with import lines in front.
                m_Code = this.ApplyCodeValidationAndRenderingAutomata(value);
            }
        }

        #endregion
    }

    #endregion
}
