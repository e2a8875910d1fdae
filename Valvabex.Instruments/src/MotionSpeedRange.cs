/*
 * A speed range that includes Start and excludes End; In returns true only for Start <= Value <
 * End.
 */
using Valvabex.Generics;
using Valvabex.Instruments;

namespace Valvabex.Instruments
{
    public class MotionSpeedRange
    {
        public int Start { get; set; }

        public int End { get; set; }

        public bool In(int Value)
        {
            return (Value >= Start) && (Value < End);
        }

    }
}
