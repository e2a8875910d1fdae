using System;
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    /// <summary>
    /// An interface for a SystemController
    /// </summary>
    public interface ISystemController: IComponent, IInitializable, IValidate
    {
        #region Supervision I/O API

        /// <summary>
        /// Sets the current to low level
        /// </summary>
        void SetCurrentLevelLow();

        /// <summary>
        /// Will set current level to normal
        /// </summary>
        void SetCurrentLevelNormal();

        /// <summary>
        /// Will state setCurrent to the desired level : SetCurrent
        /// </summary>
        void SetCurrentLevel( SetCurrent.Level level );

        /// <summary>
        /// Will reset an axis with a given level current
        /// </summary>
        void SetCurrentPerAxis( Int32 axisId, Int32 current );

        /// <summary>
        /// Will reboot instrument controller
        /// </summary>
        void Reboot();

        /// <summary>
        /// Will upload the program image to the flash memory start
        /// using the euclid AVR programmer over the serial bus
        /// </summary>
        /// <param name="Base64Image">The base64 encoded data image.</param>
        void ProgramFW( String Base64Image );

        /// <summary>
        /// Defines the acknowledgment timeout
        /// </summary>
        /// <param name="Seconds">The timeout to wait for acknowledment.
        /// can be 4, 8 or 12</param>
        void SetTimeout( Int32 Seconds = 8 );
        #endregion
    }
}
