/*
 * Supplies a concrete instrument proxy that has no profiler and a fresh, empty parameter set
 * created once per instance and returned by Properties; Initialize does nothing.
 */
#region Using Directives

using Valvabex.Generics.Business;
using Valvabex.Instruments.Parameters;

#endregion

namespace Valvabex.Instruments.Platform
{
    [Valvabex.Generics.Attributes.ExportedContainer]
    public class InstrumentProxyGeneric : InstrumentProxy
    {
        private InstrumentParameters m_Properties;

        #region Constructors

        /// <summary>
        /// The cast on null picks the base constructor that takes an IProfiler.
        /// </summary>
        public InstrumentProxyGeneric() : base((IProfiler)null)
        {
            m_Properties = new InstrumentParameters();
        }

        #endregion

        #region Instrument Methods

        /// <summary>
        /// With no setup here, the order of Initialize and Properties reads does not matter.
        /// </summary>
        public override void Initialize()
        {
        }

        #endregion

        #region Instrument Properties

        public override InstrumentParameters Properties
        {
            get { return m_Properties; }
        }

        #endregion
    }
}
