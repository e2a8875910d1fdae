/*
 * Process-wide static settings read by the Ares proxy: DoInitialize ORs interlock bits into
 * Gpp1BitControl and checks EncoderEnableFlag.
 */
using Valvabex.Generics;
namespace Valvabex.Instruments.Ares
{
    public class AresInstrumentProxyGlobal
    {
        public AresInstrumentProxyGlobal()
        {

        }

        public static int Gpp1BitControl = 0x0C;
        public static bool EncoderEnableFlag = true;
        public static int Gpp12BitControl = 0x01;
    }

}
