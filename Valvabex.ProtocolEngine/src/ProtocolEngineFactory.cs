/*
 * Builds the scripting object for a protocol engine or for one of its dependencies. Parameters are
 * gathered first and validated before any script exists: a channel opened on the product's port,
 * the product's runtime properties, language defaults and the protocol's data parameters. Only
 * IronPython code is supported, and the new script receives the protocol code. An instrument proxy
 * is then installed, created on the engine when it has none. Finally the product is exposed to the
 * script, but only for protocols that check it for modification.
 */
using log4net;
using System;
using System.Linq;

using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Instruments.Profilers;
using Valvabex.Products;
using Valvabex.Scripting;
using Valvabex.Scripting.IronPython;

namespace Valvabex.Protocols
{
    internal static class ProtocolEngineFactory
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static ILog Logger = Log.Initialize();

        /// <summary>
        /// Retrieves the script engine for a specified protocol.
        /// </summary>
        /// <param name="Engine"></param>
        /// <returns></returns>
        public static IScript GetProtocolScriptEngine(ProtocolEngineBase Engine)
        {
            IScript Script = null;

            Engine.Protocol.NotNull("Protocol");
            Engine.Product.NotNull("Product");

            // The parameter set, including a connected channel, is built before the code type is
            // checked, so an unsupported type still connects and only then throws the
            // ArgumentException below.
            ScriptParameters Params = GetParameters(Engine);
            Params.NotNull("Script Parameters").Validate();

            switch (Engine.Protocol.CodeType)
            {
                case ProtocolType.IronPython:
                    {
                        IronPythonScript IPScript = new IronPythonScript(Params, Engine.Profiler);
                        
                        IPScript.Code = Engine.Protocol.Code;

                        Script = IPScript;
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("ForProtocol.CodeType"); 
                    }
            }

            // For the main engine this call creates Engine.Instrument. A dependency engine is
            // constructed with that same instance, so for it the proxy step skips creation and
            // only installs the instrument.
            InstallInstrumentProxy(Engine, Script);
            InstallProduct(Engine, Script);
            return Script;
        }

        /// <summary>
        /// Gets the parameters for inclusion into the script engine variables space.
        /// </summary>
        /// <returns></returns>
        private static ScriptParameters GetParameters(ProtocolEngineBase Engine)
        {            
            ScriptParameters Params = new ScriptParameters();
            PopulateProductDependentScriptParameters(Engine, ref Params);
            PopulateProtocolDependentScriptParameters(Engine, ref Params);

            return Params;
        }

        /// <summary>
        /// Retrieves the communication channel from the specified product.
        /// </summary>
        /// <returns></returns>
        private static void PopulateProductDependentScriptParameters(ProtocolEngineBase Engine, ref ScriptParameters Params)
        {
            Engine.Product.NotNull("Engine.Product");
            Engine.Product.Properties.Validate();
            Engine.Product.RuntimeProperties.Validate();

            // Configure channel
            string PortName = Engine.Profiler.IsExclusive? "PortSim" :  Engine.Product.RuntimeProperties["PortName"].AsString;
            // An exclusive profiler replaces the product's PortName runtime property with the
            // simulated port "PortSim". The channel is added under CommunicationChannel before the
            // runtime properties are merged in.
            Channel IOChannel = ChannelFactory.Connect(PortName);            

            Params.Add(new Parameter() { Name = "CommunicationChannel", Value = IOChannel });
            Params.Merge(Engine.Product.RuntimeProperties);
        }

        /// <summary>
        /// Populate the params with protocol dependant data.
        /// </summary>
        /// <param name="Params"></param>
        private static void PopulateDefaultScriptParameters(IProtocol ForProtocol, ref ScriptParameters Params)
        {
            ForProtocol.NotNull("Engine.Protocol");
            // Only IronPython protocols receive default script parameters; any other type adds
            // nothing here.
            switch (ForProtocol.CodeType)
            {
                case ProtocolType.IronPython:
                    {
                        Params.Merge(Defaults.GetScriptParameters());
                        break;
                    }
            }
        }

        /// <summary>
        /// Populates the script data based on protocol constraints.
        /// </summary>
        /// <param name="Params"></param>
        private static void PopulateProtocolDependentScriptParameters(ProtocolEngineBase Engine, ref ScriptParameters Params)
        {
            Engine.Protocol.NotNull("Engine.Protocol");
            PopulateDefaultScriptParameters(Engine.Protocol, ref Params);

            // Data parameters are optional; when present they are validated before being merged.
            if (Engine.Protocol.MetaData.Execution.DataParameters != null) {
                Engine.Protocol.MetaData.Execution.DataParameters.Validate();
                Params.Merge(Engine.Protocol.MetaData.Execution.DataParameters);
            }
        }

        /// <summary>
        /// Installs the instrument reference within the script.
        /// </summary>
        /// <param name="InScript"></param>
        private static void InstallEngineInstrument(ProtocolEngineBase Engine, IScript InScript)
        {
            ScriptContext ScriptCtxt = InScript.Context;
            // An instrument that implements IInstrument is stored through that interface; any
            // other proxy is stored as it stands.
            ScriptCtxt.Instrument = Engine.Instrument is IInstrument? (IInstrumentBase)(Engine.Instrument as IInstrument) : Engine.Instrument;

            // The instrument is published to the script under the product's class name, or under
            // its name when the class name is blank or whitespace. For example, an empty class
            // name with product name Pump gives a variable named Pump.
            InScript.Parameters.Add(new Parameter()
            {
                Name = string.IsNullOrWhiteSpace(Engine.Product.ClassName) ? Engine.Product.Name : Engine.Product.ClassName,
                Value = Engine.Instrument
            });

            // The alias comes from the product attached to the instrument, which for a proxy
            // created here is the engine's product. It is added as a second variable only if it is
            // non-blank and not already a key, so an alias equal to the class name adds nothing.
            string AliasName = Engine.Instrument.Product.RuntimeProperties.RuntimeAlias;
            if (!string.IsNullOrWhiteSpace(AliasName))
            {
                if (!InScript.Parameters.ContainsKey(AliasName))
                {
                    InScript.Parameters.Add(new Parameter()
                    {
                        Name = AliasName,
                        Value = Engine.Instrument
                    });
                }
            }
        }

        /// <summary>
        /// Installs an instrument proxy into the execution script.
        /// </summary>
        /// <param name="InScript"></param>
        private static void InstallInstrumentProxy(ProtocolEngineBase Engine, IScript InScript)
        {
            Engine.NotNull("Engine");
            Engine.Product.NotNull("Engine.Product");
            InScript.NotNull("InScript");
            InScript.Context.NotNull("InScript.Context");

            Logger.DebugFormat("Attempting to install an instrument proxy for '{0}'", Engine.Product.Name);

            if (Engine.Instrument == null) {

                // A real proxy is created only when the product does not opt out with
                // NoInstrumentProxy and its runtime properties contain Assemblies. Otherwise a
                // profiler proxy bound to the script's context and runtime stands in.
                if (!Engine.Product.Attributes.HasFlag(ProductAttributes.NoInstrumentProxy) 
                    && Engine.Product.RuntimeProperties.ContainsKey("Assemblies")) {

                    Engine.Instrument = InstrumentProxyFactory.Create(InScript.Context, InScript.Context.Runtime, Engine.Profiler, Engine.Product);
                }
                else
                {
                    Logger.DebugFormat("Failed to find an instrument proxy, installing a profiler");
                    Engine.Instrument = new InstrumentProxyProfiler(null);
                    Engine.Instrument.Initialize(InScript.Context, InScript.Context.Runtime, Engine.Profiler);
                }

                // Product and protocol are assigned only to a proxy created here; an instrument
                // the engine already had keeps its own.
                Engine.Instrument.Product = Engine.Product;
                Engine.Instrument.Protocol = Engine.Protocol;
            }

            InstallEngineInstrument(Engine, InScript);
        }

        /// <summary>
        /// Installs the product reference within the script.
        /// </summary>
        /// <param name="InScript"></param>
        private static void InstallProduct(ProtocolEngineBase Engine, IScript InScript)
        {
            Engine.Protocol.NotNull("Engine.Protocol");
            Engine.Product.NotNull("Engine.Product");
            InScript.NotNull("InScript");
            InScript.Context.NotNull("InScript.Context");

            // These are the same two attributes that make PreExecution and PostExecution compute a
            // CRC of the product. Only those protocols see the product and protocol name in the
            // script context.
            if (!Engine.Protocol.Attributes.HasFlag(ProtocolAttributes.ValidateProduct) && !Engine.Protocol.Attributes.HasFlag(ProtocolAttributes.ExpectProductModification))
                return;

            InScript.Context.Product = Engine.Product;
            InScript.Context.ProtocolName = Engine.Protocol.Name;
        }
    }
}
