/*
 * Carries out a DelayCommand by blocking the calling thread for its delay divided by TimeScale.
 */
using System;
using System.Threading;

namespace Valvabex.Communication.Structures
{
    public class DelayCommandAction
    {
        #region Default Constructor
        public DelayCommandAction(int timeScale = 1)
        {
            TimeScale = timeScale;
        }
        #endregion //Default Constructor


        #region Methods

        public void ProcessDelayCommand(DelayCommand cmd)
        {
            // The divisor has a floor of 1 and the division is integer: 250 ms at TimeScale 1
            // sleeps 250 ms, and at TimeScale 4 it sleeps 62 ms.
            Thread.Sleep(cmd.DelayInMS / Math.Max(1, TimeScale));
        }
        #endregion //Methods

        #region Properties
        public int TimeScale
        {
            get; set;
        }

        #endregion //Properties

        #region Data Members

        #endregion //Data Members
    }
}
