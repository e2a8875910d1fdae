using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Implementation of a switch where you can
	/// toggle from one stage to another
	/// </summary>
	public interface ISwitch: IComponent, IInitializable, IUsageMetrics
	{
		/// <summary>
		/// Turns the switch off/up
		/// </summary>
		void Engage();
	
        /// <summary>
        /// Turns the switch on/down
        /// </summary>
		void Disengage();

        /// <summary>
        /// Collects the engagement or dissengagement of
        /// the switch from queried hardware
        /// </summary>
        Boolean IsEngaged { get; }
	}
}
