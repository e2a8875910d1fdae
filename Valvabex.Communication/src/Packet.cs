/*
 * Accumulates frame text in a StringBuilder that Port.Write fills with frame markers, payload and
 * checksum, or that the string constructor seeds with a received payload. Buffer takes a snapshot
 * of that text, and ToString puts the timestamped base's string in front of it.
 */
using System;
using System.Linq;
using System.Text;

#region Class Contracts

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

#endregion

namespace Valvabex.Communication
{
    #region Class Attributes

    #endregion

    public class Packet : TimeStamped
    {
        #region Public Members

        public Packet()
        {
        }

        public Packet(string InitValue)
        {
            Builder.Append(InitValue);
        }

        #endregion

        #region Private Members
        private Checksum m_Checksum = new Checksum(Encoding.ASCII);
        #endregion

        #region Internal Members
        internal StringBuilder Builder = new StringBuilder();
        #endregion

        #region Properties

        public string Buffer => Builder.ToString();

        /// <summary>
        /// Recomputed from the current text on every read, so the value changes as Builder grows.
        /// </summary>
        public String Checksum => m_Checksum.Calculate(Buffer);

        #endregion

        #region Interface Implementations

        public override string ToString()
        {
            return String.Format("{0} {1}", base.ToString(), Buffer);
        }

        #endregion
    }
}
