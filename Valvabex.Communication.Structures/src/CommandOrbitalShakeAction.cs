using System;
using System.Threading;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Shake duration accumulates across staging commands and is cleared only after a launch
    /// completes.
    /// </summary>
    public class CommandOrbitalShakeAction
    {
        #region Member Variables

        private int shakeTime;

        #endregion

        #region Constructors
        public CommandOrbitalShakeAction()
        {
        }
        #endregion

        #region Methods

        public void ProcessOrbitalShakeParamSettingCommand(OrbitalShakeParamSettingCommand cmd)
        {
            // Action does not need to save parameter settings.
        }

        /// <summary>
        /// Several staging commands before one launch add up. For example, T=5 then T=10 makes the
        /// launch wait 15 seconds.
        /// </summary>
        public void ProcessOrbitalShakeStagingCommand(OrbitalShakeStagingCommand cmd)
        {
            // OrbitalShakeStagingCommand has T param for Time duration
            // This time is in seconds!

            shakeTime += cmd.Param["T"];
        }

        public void ProcessOrbitalShakeLaunchCommand(CommandAction act, OrbitalShakeLaunchCommand cmd)
        {
            // Simulated orbital shaking - wait for the staged shake time.

            act.Abort = false;
            DateTime start;

            start = System.DateTime.Now;
            // Abort is checked once per second, so a launch can run up to about one second past
            // the staged time or past an abort.
            while (!act.Abort && System.DateTime.Now < start + TimeSpan.FromMilliseconds(shakeTime * 1000))
            {
                Thread.Sleep(1000);
            }
            // Cleared so the next launch waits only for time staged after this one.
            shakeTime = 0;
        }

        #endregion
    }
}
