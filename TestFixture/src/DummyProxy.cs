/*
 * Instrument proxy double that passes null to its base and does no work in Initialize.
 */
using System;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;
using Valvabex.Scripting;

namespace TestFixture
{
	[Valvabex.Generics.Attributes.ExportedContainer]
	public class DummyProxy : InstrumentProxy
	{
		/// <summary>
		/// A new Guid is made on every read, so two reads never compare equal.
		/// </summary>
		public System.Guid ID { get { return System.Guid.NewGuid(); } }

		/// <summary>
		/// Only this parameterless constructor sets the product and protocol contexts, taking both
		/// from Dummy.
		/// </summary>
		public DummyProxy() : base(null)
		{
			m_ProductContext = Dummy.Product;
			m_ProtocolContext = Dummy.Protocol;
		}

		public DummyProxy(Channel ProxyChannel = null, IScriptContextRuntime ProxyContextRuntime = null, Profiler ProxyProfiler = null) : base(null)
		{
			if(ProxyChannel == null)
				ProxyChannel = DummyChannel.Create();

			if(ProxyContextRuntime == null)
				ProxyContextRuntime = new DummyScriptContextRuntime();

			if(ProxyProfiler == null)
				ProxyProfiler = new Profiler();
		}

		public override void Initialize()
		{
		}
		public override InstrumentParameters Properties
		{
			// A new, empty parameter set is returned on every read.
			get { return new InstrumentParameters(); }
		}
	}
}
