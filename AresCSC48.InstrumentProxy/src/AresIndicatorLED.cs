/*
 * Sets the indicator LED to off, steady or blinking red, green or yellow by editing the LED bits
 * of the shared static Gpp1BitControl register image and writing the whole image to the LED port.
 * Every method clears the bits under IndicatorLedBitMask first, then ORs in its own code, so other
 * bits already in the image are written back as they are.
 */
namespace Valvabex.Instruments.Ares
{
    using Valvabex.Generics;

    public class AresIndicatorLED 
    {
        private readonly IAresInternal m_InternalProxy;

        internal AresIndicatorLED(Valvabex.Instruments.Ares.IAresInternal InternalProxy)
        {
            m_InternalProxy = ((Validations.NotNull(InternalProxy, "InternalProxy")));
        }


        public void TurnOff()
        {
            //Ares uses only the 5 least significant bits and has a hardwired LED that uses Gpp[3].
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl);
        }

        public void TurnOnLED_Red()
        {
            // Clearing the mask first is what lets colours switch: going from green (0x80)
            // straight to red without it would leave 0xC0, the yellow code.
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            AresInstrumentProxyGlobal.Gpp1BitControl |= 0x40;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl); 
        }

        public void TurnOnLED_Green()
        {
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            AresInstrumentProxyGlobal.Gpp1BitControl |= 0x80;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl); 
        }

        public void TurnOnLED_Yellow()
        {
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            AresInstrumentProxyGlobal.Gpp1BitControl |= 0xC0;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt, AresInstrumentProxyGlobal.Gpp1BitControl);
        }

        public void BlinkLED_Red()
        {
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            // Blinking codes all carry bit 5 (0x20): red is 0x20, green 0x60 and yellow 0xA0,
            // while the steady codes 0x40, 0x80 and 0xC0 leave it clear.
            AresInstrumentProxyGlobal.Gpp1BitControl |= 0x20;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl); 
        }

        public void BlinkLED_Green()
        {
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            AresInstrumentProxyGlobal.Gpp1BitControl |= 0x60;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl); 
        }

        public void BlinkLED_Yellow()
        {
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.IndicatorLedBitMask;
            AresInstrumentProxyGlobal.Gpp1BitControl |= 0xA0;
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberIndicatorLED"].AsInt , AresInstrumentProxyGlobal.Gpp1BitControl); 
        }
        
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


        public int IsTurnedOn
        {
            get 
            {
                // Returns the masked bits shifted down by 5, so with the codes above and a mask
                // covering bits 5 to 7, red gives 2, yellow 6, blinking red 1 and off 0.
                return (AresInstrumentProxyGlobal.Gpp1BitControl & AresInstrumentProxyConstants.IndicatorLedBitMask) >> 5;
            }
        }
    }
}
