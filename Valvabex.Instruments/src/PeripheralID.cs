/*
 * Identifies a peripheral type by the GUID and name taken from its Type, plus a component number
 * that starts at 0.
 */
using System;
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    public class PeripheralID : IPeripheralID
    {
        #region Declarations
        private Guid m_ID;
        private string m_Name;
        private Int32 m_PeripheralComponentID;
        #endregion

        #region Construction

        public PeripheralID(Type TypePeripheral)
        {
            m_ID = TypePeripheral.GUID;
            m_Name = TypePeripheral.Name;
        }

        #endregion
        #region Interface Implementation

        public Guid ID
        {
            get { return m_ID; }
        }

        public string Name
        {
            get { return m_Name; }
        }
        /// <summary>
        /// Explicit implementation: the component number can be read or set only through an
        /// IPeripheralID reference.
        /// </summary>
        Int32 IPeripheralID.PeripheralComponentID
        {
            get { return m_PeripheralComponentID; }
            set { m_PeripheralComponentID = value; }
        }

        #endregion

    }
}
