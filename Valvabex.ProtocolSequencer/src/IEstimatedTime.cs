/*
 * Lets a type estimate a run duration from untyped parameters.
 */
using System;

namespace Valvabex.Protocols.Sequencer
{
    public interface IEstimatedTime
    {
        TimeSpan EstimateDuration(object parameters);
    }
}
