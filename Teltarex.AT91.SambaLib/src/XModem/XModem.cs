/*
 * Moves data over a serial port with the XModem protocol in 128-byte blocks, checked by CRC-16 or
 * an 8-bit sum. Receiving requests each block with one control byte; sending waits for the
 * receiver's start byte, which picks the check mode, and repeats each block until it is
 * acknowledged. Failure after MaxRetries throws SambaException on receive and gives a negative
 * code on send.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Teltarex.AT91.SambaDeviceLibrary.XModem
{
    /// <summary>
    /// XModem (128-byte blocks, CRC-16 or checksum) over the boot monitor's DBGU serial link.
    /// </summary>
    class XModem
    {
        /// <summary>
        /// Control bytes of the XModem protocol; CTRLZ pads the last block and the letter C asks
        /// for CRC mode.
        /// </summary>
        private const byte SOH = 0x01;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte CTRLZ = 0x1A;
        private const byte CRC = (byte)'C';
        private const int MaxRetries = 16;

        private SerialPort port;

        internal XModem(SerialPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// Receives a whole transfer; the result holds every block, padding included.
        /// </summary>
        internal byte[] XModemReceive(bool useCrc)
        {
            List<byte> data = new List<byte>();
            // Block numbers are bytes, so after 255 the next expected number is 0, matching the
            // sender's wrap.
            byte expected = 1;
            byte request = useCrc ? CRC : NAK;
            int retries = 0;

            while (true)
            {
                // The first request is C or NAK to pick the check mode; later ones ACK a good
                // block or NAK a bad one.
                port.Write(new byte[] { request }, 0, 1);

                int c = ReadByte();

                if (c == EOT)
                {
                    port.Write(new byte[] { ACK }, 0, 1);
                    return data.ToArray();
                }

                if (c == CAN)
                    throw new SambaException("XModem transfer cancelled by remote");

                if (c == SOH)
                {
                    // SOH is already consumed, so this holds the block number, its complement, 128
                    // data bytes, then two CRC bytes or one sum byte.
                    byte[] block = new byte[2 + 128 + (useCrc ? 2 : 1)];

                    for (int i = 0; i < block.Length; i++)
                        block[i] = (byte)ReadByte();

                    if (block[0] == (byte)~block[1] && BlockValid(block, 2, useCrc))
                    {
                        // A valid block with another number, such as a resend of the previous one,
                        // is acknowledged without storing its data.
                        if (block[0] == expected)
                        {
                            for (int i = 0; i < 128; i++)
                                data.Add(block[2 + i]);

                            expected++;
                        }

                        request = ACK;
                        retries = 0;
                        continue;
                    }
                }

                // Any other byte or a bad block: drop what is buffered and NAK; the 17th failure
                // in a row ends the transfer.
                port.DiscardInBuffer();
                request = NAK;

                if (++retries > MaxRetries)
                    throw new SambaException("XModem receive failed");
            }
        }

        /// <summary>
        /// Sends srcsz bytes of src; returns the number of bytes sent or a negative value on failure.
        /// </summary>
        internal int XmodemTransmit(byte[] src, int srcsz)
        {
            bool useCrc;
            int c = WaitStart();

            if (c < 0)
                return -1;

            useCrc = c == CRC;

            byte blockNumber = 1;

            for (int offset = 0; offset < srcsz; offset += 128)
            {
                byte[] block = new byte[3 + 128 + (useCrc ? 2 : 1)];

                block[0] = SOH;
                block[1] = blockNumber;
                block[2] = (byte)~blockNumber;

                for (int i = 0; i < 128; i++)
                    block[3 + i] = offset + i < srcsz ? src[offset + i] : CTRLZ;

                if (useCrc)
                {
                    ushort crc = Crc16(block, 3, 128);
                    // The CRC goes high byte first, after the 3-byte header and 128 data bytes.
                    block[131] = (byte)(crc >> 8);
                    block[132] = (byte)crc;
                }
                else
                {
                    block[131] = Checksum(block, 3, 128);
                }

                int retries = 0;

                // Resends the whole block on NAK, timeout or any other reply, at most 16 times.
                do
                {
                    if (++retries > MaxRetries)
                        return -2;

                    port.Write(block, 0, block.Length);
                    c = TryReadByte();

                    if (c == CAN)
                        return -3;
                }
                while (c != ACK);

                blockNumber++;
            }

            // Zero bytes send no block, only EOT.
            for (int retries = 0; retries < MaxRetries; retries++)
            {
                port.Write(new byte[] { EOT }, 0, 1);

                if (TryReadByte() == ACK)
                    return srcsz;
            }

            return -4;
        }

        private int WaitStart()
        {
            for (int retries = 0; retries < MaxRetries; retries++)
            {
                int c = TryReadByte();

                if (c == CRC || c == NAK)
                    return c;

                if (c == CAN)
                    return -1;
            }

            return -1;
        }

        /// <summary>
        /// Unlike TryReadByte, a read timeout leaves this method as an exception.
        /// </summary>
        private int ReadByte()
        {
            return port.ReadByte();
        }

        private int TryReadByte()
        {
            try
            {
                return port.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }

        /// <summary>
        /// start is the data offset in a block whose SOH byte is not stored.
        /// </summary>
        private static bool BlockValid(byte[] block, int start, bool useCrc)
        {
            if (useCrc)
                return Crc16(block, start, 128) == (ushort)((block[start + 128] << 8) | block[start + 129]);

            return Checksum(block, start, 128) == block[start + 128];
        }

        private static byte Checksum(byte[] buffer, int start, int length)
        {
            byte sum = 0;

            // The sum wraps modulo 256: bytes 200 and 100 give 44.
            for (int i = start; i < start + length; i++)
                sum += buffer[i];

            return sum;
        }

        private static ushort Crc16(byte[] buffer, int start, int length)
        {
            // XModem CRC-16: initial value 0, polynomial 0x1021, most significant bit first.
            ushort crc = 0;

            for (int i = start; i < start + length; i++)
            {
                crc ^= (ushort)(buffer[i] << 8);

                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }

            return crc;
        }
    }
}
