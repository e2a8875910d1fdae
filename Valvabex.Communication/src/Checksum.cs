using System;
using System.Text;

#region Class Contracts

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

#endregion

namespace Valvabex.Communication
{
    #region Class Attributes

    #endregion

    /// <summary>
    /// Renders a CRC as uppercase hex padded to Length digits. For a 16-bit CRC, Length is 4 and
    /// the format is "X4", so 0xA3 becomes "00A3".
    /// </summary>
    public class Checksum
    {
        #region Members

        /// <summary>
        /// Conforms to ITU 16-bit CRC Standard
        /// </summary>
        static CRC m_Crc = CRC.CCITT;

        /// <summary>
        /// Default to ASCII
        /// </summary>
        Encoding m_Encoding = Encoding.ASCII;

        #endregion

        #region Constructors

        public Checksum(Encoding Encoding)
        {
            m_Encoding = Encoding;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieve a checksum for a series of bytes in ASCII-HEX format
        /// </summary>
        internal String Calculate(byte[] buffer, int offset, int count)
        {
            String Format = "X" + Length;
            return m_Crc.Calculate(buffer, offset, count).ToString(Format);
        }

        public String Calculate(String Buffer)
        {
            // Always encodes as ASCII, whatever encoding the constructor received.
            var Data = Encoding.ASCII.GetBytes(Buffer);
            return Calculate(Data, 0, Data.Length);
        } 
        #endregion

        #region Properties

        public int Length => m_Crc.Width / 4;

        internal Encoding Encoding => m_Encoding;

        #endregion
    }
}
