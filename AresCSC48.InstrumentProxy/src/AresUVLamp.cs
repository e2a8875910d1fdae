/*
 * Turns the UV lamp on and off by setting or clearing one bit in the process-wide word
 * AresInstrumentProxyGlobal.Gpp1BitControl and then writing the whole word to the port named by
 * the "PortNumberUV" property. Its state comes from reading that same port back as millivolts and
 * checking it against the "UVLampMinMv" and "UVLampMaxMv" properties. Because the control word is
 * shared, each write also sends whatever other bits other code has set in it. Sleep switches the
 * lamp off, and Initialize and Shutdown do nothing.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using Valvabex.Generics;

    public class AresUVLamp : ILamp
    {
        /// <summary>
        /// Supplies the IO port access and the named Properties that every member reads. It is set
        /// once in the constructor and never replaced.
        /// </summary>
        private readonly IAresInternal m_InternalProxy;

        internal AresUVLamp(Valvabex.Instruments.Ares.IAresInternal InternalProxy)
        {
            m_InternalProxy = ((Validations.NotNull(InternalProxy, "InternalProxy")));
        }

        #region ILamp Members

        public void TurnOff()
        {
            // Only bit 1 changes; the rest of the shared word, LED bits included, is written to
            // the UV port unchanged.
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.UVLampBitMask;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberUV"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl);
        }

        public void TurnOn()
        {
            // The bit is set in the shared word before the write, so the word keeps a record of
            // the last command even though IsTurnedOn never looks at it.
            AresInstrumentProxyGlobal.Gpp1BitControl |= AresInstrumentProxyConstants.UVLampBitMask;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberUV"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl);
        }

        public TimeSpan UtilizationTime
        {
            get 
            {
                throw new NotImplementedException();
            }
        }

        public uint UtilizationCount
        {
            get 
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IComponent Members

        public void Initialize()
        {
        }


        /// <summary>
        /// Parameters is ignored, so any arguments give the same result as TurnOff.
        /// </summary>
        public void Sleep(params object[] Parameters)
        {
            this.TurnOff();
        }

        public void Shutdown()
        {
        }

        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        #endregion

        #region IUVLamp Members

        public int MinVoltageInMv
        {
            get 
            {
                return this.m_InternalProxy.Properties["UVLampMinMv"].AsInt;
            }
        }

        public int MaxVoltageInMv
        {
            get 
            {
                return this.m_InternalProxy.Properties["UVLampMaxMv"].AsInt;
            }
        }

        public int VoltageInMv
        {
            get 
            {
                // The port that receives the control word is the one read here, and its raw value
                // is taken as millivolts.
                return this.m_InternalProxy.IO.GetPortData( this.m_InternalProxy.Properties["PortNumberUV"].AsInt );
            }
        }

        /// <summary>
        /// Judged from measured voltage, not the commanded bit, so a failed lamp reads as off even
        /// after TurnOn.
        /// </summary>
        public bool IsTurnedOn
        {
            get 
            {
                // The port is read once and both limits are checked against that one reading. For
                // example, with limits of 1000 and 5000 mV, a reading of 999 gives false and 3000
                // gives true.
                var v = this.VoltageInMv;
                
                // Both limits are inclusive; a reading above the maximum also counts as off.
                return (v >= this.MinVoltageInMv) && (v <= this.MaxVoltageInMv);
            }
        }
        #endregion
    }
}
