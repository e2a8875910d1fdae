using System;

namespace Valvabex.Instruments
{
	/// <summary>
	/// A door that can be interlocked; Close may be unlocked again later by the implementation.
	/// </summary>
	public interface IDoor: IInterlocked
	{
        /// <summary>
        /// Will tell if the door is open or close
        /// </summary>
		Boolean IsOpen
        {
            get;
        }

        /// <summary>
        /// Will open the door for access
        /// </summary>
		void Open();

        /// <summary>
        /// Will close the door. Should automatically unlock
        /// after a while.
        /// </summary>
		void Close();
	}
}
