using System;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Defines thee contract for a movement controller that will
    /// be able to handle reference loss on pre-established thresholds
    /// </summary>
	public interface IReferenceLoss
	{
        /// <summary>
        /// Represents the threshold for detecting reference loss. If 
        /// the same spot where reference should be found misses this
        /// reference point plus/minus any steps in this threshold,
        /// an error should/can be emitted to caller objects.
        /// </summary>
		Int32 StepLossThreshold
        {
            // Allowed deviation in steps around the reference point before loss is reported.
            get;
            set;
        }
	}
}
