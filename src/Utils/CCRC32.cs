/*
 * Computes a standard reflected CRC-32 (polynomial 0x04C11DB7, initial value and final XOR
 * 0xFFFFFFFF) over data fed in successive blocks. The lookup table is built once and shared by all
 * instances.
 */
using System;
using Telbetec.RalriNex;

namespace Telbetec.Utils
{
	/// <summary>
	/// Calculates CRC32 of input vector
	/// </summary>
	class CCRC32
	{
		private UInt32 m_dwCRC32 = 0xFFFFFFFF;

		private static UInt32 ReverseBits( UInt32 InNum, Byte ReversCount )
		{
			UInt32 OutNum = 0;
			for ( ; (ReversCount > 0); ReversCount-- )
			{
				OutNum = (OutNum << 1) | ( InNum & 0x01);
				InNum >>= 1;
			}
			return OutNum;
		}

		private static UInt32[] s_adwTable = null;

		private static void SInitTable()
		{
			if ( s_adwTable != null )
				return;

			s_adwTable = new UInt32[256];
			UInt32 Poly = 0x04C11DB7;

			for ( UInt32 Ii = 0; Ii <= 0xFF; Ii++ )
			{
				// Each entry is built MSB-first from the bit-reversed index and then reversed
				// back, which yields the reflected table entry.
				s_adwTable[Ii] = ReverseBits( Ii, 8 ) << 24;
				for ( byte Jj = 0; Jj < 8; Jj++ )
				{
					s_adwTable[Ii] = (s_adwTable[Ii] << 1) ^ ((s_adwTable[Ii] & 0x80000000) != 0 ? Poly : 0);
				}

				s_adwTable[Ii] = ReverseBits( s_adwTable[Ii], 32 );
			}
		}

		/// <summary>
		/// Calculate from given array of bytes
		/// </summary>
		/// <param name="BytesArray"></param>
		public void CalculateDataBlock( Byte[] BytesArray )
		{
			if ( s_adwTable == null)
				SInitTable();

			// The running value persists between calls, so feeding data in several blocks gives
			// the same result as one call over all the bytes.
			for ( UInt32 dwIndex = 0; dwIndex < BytesArray.Length; dwIndex++ )
				m_dwCRC32 = ( m_dwCRC32 >> 8 ) ^ s_adwTable[((m_dwCRC32 & 0xFF) ^ BytesArray[dwIndex])];

		}

		/// <summary>
		/// Return calculated value (inverting of current value)
		/// </summary>
		/// <returns></returns>
		public UInt32 GetCRC32Value()
		{
			return m_dwCRC32 ^ 0xFFFFFFFF;
		}
	}
}
