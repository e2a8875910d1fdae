/*
 * Polling helpers that sleep in fixed slices while counting a caller's time budget down to zero.
 */
using System;
using System.Threading;

namespace Valvabex.Generics.Threading
{
    public static class ProcUtils
    {
        public delegate bool WaitBreak(object Context);

        public static void SleepInChunks(ref TimeSpan MSec, TimeSpan PollingTimeMSec)
        {
            // Example: 120 ms with 50 ms polling sleeps 50, then 50, then 20, leaving zero.
            Thread.Sleep(MSec > PollingTimeMSec ? PollingTimeMSec : MSec);

            if (MSec > PollingTimeMSec)
            {
                MSec = MSec - PollingTimeMSec;
            }
            else
            {
                MSec = TimeSpan.FromSeconds(0);
            }
        }

        public static bool WaitUntil(ref TimeSpan TimeOut, WaitBreak HandlerWaitBreak
            , object HandlerWaitBreakContext = null, int PollingTimeMSec = 50)
        {
            // The predicate is checked before any sleep, so a zero timeout still gives one check,
            // and the last result is returned.
            bool BreakResult = HandlerWaitBreak(HandlerWaitBreakContext);

            while (TimeOut > TimeSpan.FromSeconds(0) && !BreakResult)
            {
                SleepInChunks(ref TimeOut, TimeSpan.FromMilliseconds(PollingTimeMSec));

                BreakResult = HandlerWaitBreak(HandlerWaitBreakContext);
            }

            return BreakResult;
        }


    }
}
