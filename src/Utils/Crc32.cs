using System;

using bool_t                             = System.Boolean;
using uint8_t                            = System.Byte;
using uint16_t                           = System.UInt16;
using uint32_t                           = System.UInt32;
using int8_t                             = System.SByte;
using int16_t                            = System.Int16;
using int32_t                            = System.Int32;
using BYTE                               = System.Byte;
using DWORD                              = System.UInt32;


using Telbetec.RalriNex;

namespace Telbetec.Utils
{
    /// <summary>
    /// Reflected CRC-32 over polynomial 0x04C11DB7, with an all-ones start value and a final
    /// inversion. Feed blocks in order, then read the value.
    /// </summary>
    internal sealed class Crc32
    {
        /// <summary>
        /// Running register with no reset, so each checksum needs a new instance.
        /// </summary>
        private uint32_t m_dwCRC32 = 0xFFFFFFFF;

        // Reverse the bit order of an unsigned integer.
        // InNum is the unsigned integer to reverse the bits of. 
        // ReverseCount is the unsigned int containing the number of stored bits in InNum to reverse (typically 32/16/8).
        private static uint32_t ReverseBits(uint32_t InNum, byte ReversCount)
        {
            uint32_t iOutNum = 0;
            // Only the low ReversCount bits are read. For example, 0x01 reversed over 8 bits gives
            // 0x80.
            for (; ReversCount > 0; ReversCount--)
            {
                iOutNum = (iOutNum << 1) | (InNum & 1);
                InNum >>= 1;
            }
            return iOutNum;
        }

        // Generate the table of CRC remainders for all possible bytes.
        private static uint32_t[] GetCrcTable()
        {
            uint32_t[] tCrcTable = new uint32_t[256];
            // Dividend to divisor ratio formed test for all possible bytes.
            for (uint32_t iDividend = 0; iDividend <= 255; iDividend++)
            {
                // Compare and move the bit to the left, or, xor.
                uint32_t iRemainder = ((ReverseBits(iDividend, 8) << 24));

                // Divisor ratio to dividend's 8-bit test.
                for (byte iDivisor = 0; iDivisor < 8; iDivisor++)
                    iRemainder = (iRemainder << 1) ^ (((iRemainder & 0x80000000) != 0) ? 0x04c11db7u : 0u);
                // Reversing the MSB-first remainder gives the entry that the LSB-first loop in
                // CalculateDataBlock expects.
                tCrcTable[iDividend] = ReverseBits(iRemainder, 32);
            }
            return tCrcTable;
        }
        private static readonly UInt32[] table = GetCrcTable();

        /// <summary>
        /// State carries over between calls, so data may be split across several blocks. A null
        /// array throws.
        /// </summary>
        public void CalculateDataBlock(byte[] BytesArray)
        {
            for (int i = 0; i < BytesArray.Length; i++)
            {
                // Perform a lookup on the table, xor and index.
                m_dwCRC32 = (m_dwCRC32 >> 8) ^ table[(m_dwCRC32 & 0x000000FF) ^ BytesArray[i]];
            }
        }

        public UInt32 GetCRC32Value()
        {
            // The register itself is left unchanged, so more data may still be added after
            // reading.
            return (m_dwCRC32 ^ 0xFFFFFFFF);
        }

    }
}
