using System.Text;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Simulated GPIO ports. The port values are static, so the other simulated actions can read
    /// and set them (e.g. the encoder flags on port 4).
    /// </summary>
    public class CommandGPIOAction
    {
        public static int[] portData = new int[16];

        /// <summary>
        /// The output mask becomes the port value; a command without one leaves it.
        /// </summary>
        public void ProcessGPIOSetDataCommand(GPIOSetDataCommand cmd)
        {
            if (cmd.OutputMask.HasValue)
                portData[cmd.PortNo] = cmd.OutputMask.Value;
        }

        /// <summary>
        /// Answers "cB&lt;port&gt;[E&lt;output id&gt;]/&lt;value&gt;;".
        /// </summary>
        public void ProcessGPIOQueryCommand(GPIOQueryCommand cmd, ref StringBuilder Results)
        {
            Results.AppendSafe(string.Format("{0}/{1};", cmd, portData[cmd.PortNo]));
        }
    }
}
