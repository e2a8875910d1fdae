/*
 * Empty parameter container over InstrumentParameters; InstrumentProxyProfiler returns one as its
 * Properties.
 */
using Valvabex.Generics;
using Valvabex.Communication.Structures;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Profilers
{
    /// <summary>
    /// Profiler properties
    /// </summary>
    public class InstrumentProfilerProperties : InstrumentParameters, IParameters
    {
        public InstrumentProfilerProperties() : base() 
        {
        }
    }
}
