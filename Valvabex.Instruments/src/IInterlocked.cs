using System;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Objects that can be locked and unlected for safety or other purposes
    /// </summary>
	public interface IInterlocked
	{
        /// <summary>
        /// Gets or sets the lock state
        /// </summary>
		Boolean Interlock
        {
            // True means the object is locked.
            get;
            set;
        }
	}
}
