/*
 * Computes table-driven CRCs of width 8, 16, 24 or 32 over byte buffers or strings. The
 * constructor stores the parameters, derives the masks and fills a 256-entry table once. Calculate
 * then folds in one byte per table lookup, shifting right for reflected data and left otherwise,
 * before the final reflection, XOR and mask.
 */
using System;
using System.Linq;
using System.Text;

namespace Valvabex.Generics
{
	public class CRC
	{
        public static CRC CCITT { get {return new CRC(16,0x1021, 0xffff, 0x0000, false, false);} }
		public static CRC CRC16 { get {return new CRC(16,0x8005, 0x0000, 0x0000, true, true);} }
		public static CRC CRC32 { get { return new CRC(32, 0x04c11db7, 0xffffffff, 0xffffffff, true, true); } }

		private int width;
		private uint polynomial;
		private uint initialValue;
		private uint finalXORValue;
		private bool reflectData;
		private bool reflectResult;
		
		private uint topBit;
		private uint resultMask;

		private uint[] crcTable = new uint[256];
		
		public CRC() : this(32, 0x02, 579, 799, false, false)
		{
		}
		
		public CRC(int width, uint polynomial, uint initialValue, uint finalXORValue, bool reflectData, bool reflectResult)
		{
			if (width < 8 || width > 32)
				throw new ArgumentOutOfRangeException("CRC width must be between 8 and 32");
			if (width % 8 != 0)
				throw new ArgumentException("CRC width must be a multiple of 8");
			
			this.width = width;
			this.polynomial = polynomial;
			this.initialValue = initialValue;
			this.finalXORValue = finalXORValue;
			this.reflectData = reflectData;
			this.reflectResult = reflectResult;

			topBit = 1U << (width - 1);
			// All bits up to and including the top bit, e.g. width 16 gives topBit 0x8000 and mask
			// 0xFFFF.
			resultMask = topBit | (topBit - 1); // = ((topBit << 1) - 1)
			
			InitTable();
		}
		
		public int Width
		{
			get { return width; }
		}

		/// <summary>
		/// Do CRC calculation
		/// </summary>
		/// <param name="buffer">Input buffer</param>
		/// <param name="offset">Offset to start from</param>
		/// <param name="count">Counter indicating how many bytes to read</param>
		/// <returns>CRC</returns>
		public uint Calculate(byte[] buffer, int offset, int count)
		{
			uint _CRC = initialValue;
			
			if (reflectData)
			{
				// The register is kept bit-reversed so each data byte meets its low byte, which
				// matches the reflected table; a result that must not be reflected is reversed
				// back after the loop.
				_CRC = ReflectBits(_CRC, width);
				
				for (var i = offset; i - offset < count; ++i)
				{
					var _Index = (byte)(buffer[i] ^ _CRC);
					_CRC = (crcTable[_Index] ^ (_CRC >> 8));
				}
				
				if (!reflectResult)
					_CRC = ReflectBits(_CRC, width);
			}
			else
			{
				for (var i = offset; i - offset < count; ++i)
				{
					// Bits shifted above width stay in the register and are cleared by resultMask
					// on return.
					var _Index = ((byte)(buffer[i] ^ (_CRC >> (width - 8))));
					_CRC = (crcTable[_Index] ^ (_CRC << 8));
				}
				
				if (reflectResult)
					_CRC = ReflectBits(_CRC, width);
			}

			return (resultMask & (_CRC ^ finalXORValue));
		}
		
		public uint Calculate(string Buffer)
		{
			var _Payload = System.Text.Encoding.Default.GetBytes(Buffer);
			return Calculate(_Payload, 0, _Payload.Length);
		}

		protected void InitTable()
		{
			for ( uint i = 0; i < crcTable.Length; ++i)
			{
				var _CRC = i;
				// Each entry is one byte placed at the top of the register after eight polynomial
				// steps, reversed going in and coming out when data is reflected.
				if ( reflectData )
					_CRC = ReflectBits(_CRC, 8);
				_CRC <<= width - 8;
				
				for ( var j = 0; j < 8; ++j)
				{
					if ((_CRC & topBit) != 0)
						_CRC = (_CRC << 1) ^ polynomial;
					else
						_CRC = _CRC << 1;
				}
				
				if (reflectData)
					_CRC = ReflectBits(_CRC, width);
				crcTable[i] = resultMask & _CRC;
			}
		}

		protected static uint ReflectBits(uint input, int count)
		{
			uint _Result = 0;
			// Reverses the lowest count bits and drops the rest, e.g. ReflectBits(0x01, 8) is
			// 0x80.
			uint _Mask = ( 1U << ( count - 1 ) );
			
			for ( uint _Incrementer = 1; _Mask != 0; _Mask >>= 1, _Incrementer <<= 1 )
				if ( (input & _Mask) != 0 )
					_Result |= _Incrementer;
			
			return _Result;
		}
	}
}
